// Stands in for System.Windows.Interactivity's Behavior<T> (the Blend SDK assembly is not served by
// any package registry here). Only what 002's RepositionPopupBehavior uses: AssociatedObject and
// the OnAttached/OnDetaching overrides, run by Attach and Detach.
namespace System.Windows.Interactivity
{
    public abstract class Behavior<T> where T : DependencyObject
    {
        protected T AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = (T)dependencyObject;
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached() { }

        protected virtual void OnDetaching() { }
    }
}
