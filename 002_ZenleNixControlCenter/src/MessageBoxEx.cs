using System.Linq;
using System.Windows;

namespace ZenleNix.ControlCenter
{
    /// <summary>
    /// Extended and configurable MessageBox
    /// </summary>
    public static class MessageBoxEx
    {       
        /// <summary>
        /// Centres on the single active window. If no window is active, SingleOrDefault returns
        /// null and the box centres on the screen, with no fallback to the main window.
        /// </summary>
        public static MessageBoxResult Show( string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon )
        {
            MessageBoxExDialog  msg = new MessageBoxExDialog();
                                msg.MessageBoxText  = messageBoxText;
                                msg.Caption         = caption;
                                msg.Button          = button;
                                msg.MessageBoxIcon  = icon;
                                
            // 1) Try to configure owner for called messagebox
            try // single or default fails, if owner is set but cannot be found since it has been closed before being set
            {
                // Note - specifying an owner for the message box will show the message box centered on the owner.
                // If there was no owner specified, the message box would be centered on the screen. 
                msg.Owner =
                    Application.Current.Windows.OfType<Window>().Where( x => x.IsActive ).SingleOrDefault();
            }
            catch
            {
                // 2) Fallback to main window
                try
                {
                    // Reached only if the first attempt throws, for example when more than one
                    // window is active or the active window has already closed.
                    msg.Owner = Application.Current.MainWindow;
                }
                catch{}
            }
                        
            msg.ShowDialog();
            
            // DialogResult stays null when the dialog is closed without choosing, such as from the
            // title bar; None is returned then.
            if( msg.DialogResult.HasValue )
            {
                return msg.MsgBoxResult; // Result from MSG Box
            }
            
            // Dialog closed without result
            return MessageBoxResult.None; 
        }        
    }
}
