/*
 * Command that brings back the application's main window. It shows App.wnd and resets its state to
 * Normal, so a hidden or minimized window reappears. CanExecute is always true.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace ZenleNix.ControlCenter
{
    public class DoubleClickMessageCommand : ICommand
    {
        public void Execute(object parameter)
        {
            var app = (App)Application.Current;
            app.wnd.Show();
            app.wnd.WindowState = WindowState.Normal;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Because CanExecute never changes, the event accessors discard subscribers and the event
        /// is never raised.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }
    }
}
