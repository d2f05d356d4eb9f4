using System.Windows.Forms;

namespace ZenleNix.Service
{
    /// <summary>
    /// A window that is never shown; Application.Run(new HiddenForm()) gives the service a
    /// message loop of its own.
    /// </summary>
    public class HiddenForm : Form
    {
        public HiddenForm()
        {
            ShowInTaskbar = false;
        }

        protected override void SetVisibleCore(bool value)
        {
            // The handle is made so the window receives messages, but it stays invisible.
            if (!IsHandleCreated)
                CreateHandle();
            base.SetVisibleCore(false);
        }
    }
}
