/*
 * Keeps a WPF Popup placed correctly when the window holding its PlacementTarget moves or resizes.
 * On attach it finds that window and subscribes to LocationChanged and SizeChanged. On detach it
 * removes the same handlers. Both handlers make the Popup recompute its position by changing
 * HorizontalOffset and restoring it.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interactivity;

namespace ZenleNix.ControlCenter.Behaviors
{
    // http://stackoverflow.com/questions/630147/popup-and-move-with-window
    // http://stackoverflow.com/questions/17474058/how-to-move-the-popup-when-the-parent-window-is-moved-without-changing-the-popup
    // http://stackoverflow.com/questions/17474058/how-to-move-the-popup-when-the-parent-window-is-moved-without-changing-the-popup

    public class RepositionPopupBehavior : Behavior<Popup>
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            // PlacementTarget must already be set and inside a window when the behavior attaches;
            // otherwise nothing is subscribed and the popup never follows the window.
            var window = Window.GetWindow(this.AssociatedObject.PlacementTarget);
            if (window == null) return;

            window.LocationChanged += OnLocationChanged;
            window.SizeChanged += OnSizeChanged;
            this.AssociatedObject.Loaded += AssociatedObject_Loaded;
        }

        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            // The window is resolved again here, so the handlers are only removed if the same
            // window is found as at attach time.
            var window = Window.GetWindow(this.AssociatedObject.PlacementTarget);
            if (window == null) return;

            window.LocationChanged -= OnLocationChanged;
            window.SizeChanged -= OnSizeChanged;
            this.AssociatedObject.Loaded -= AssociatedObject_Loaded;
        }

        void OnLocationChanged(object sender, EventArgs e)
        {
            // Assigning the current value again would not count as a change, so the offset is
            // moved by one and then restored. The two changes make the Popup re-place itself
            // relative to the moved target, and it ends at its original offset.
            var offset = this.AssociatedObject.HorizontalOffset;
            this.AssociatedObject.HorizontalOffset = offset + 1;
            this.AssociatedObject.HorizontalOffset = offset;
        }

        void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Uses the same one-pixel nudge as OnLocationChanged, so a resize also re-places the
            // popup.
            var offset = this.AssociatedObject.HorizontalOffset;
            this.AssociatedObject.HorizontalOffset = offset + 1;
            this.AssociatedObject.HorizontalOffset = offset;
        }
    }
}
