/*
 * Wraps starting, stopping and proxy reset of the service behind confirmation dialogs. Start and
 * Stop ask first unless askUserForConsent is false, then call a new Service object and tell the
 * user to restart applications. ResetProxy always asks, stops the service before it resets the
 * Windows proxy settings, and shows the same restart notice.
 */
using System.Windows;
using ZenleNix.Client;
using ZenleNix.ControlCenter.Properties;
namespace ZenleNix.ControlCenter.Logic
{
    /// <summary>
    /// Basic helper for SERVICE functions
    /// </summary>
    public static class ServiceHandling
    {
        /// <summary>
        /// Starts RALDEVEX
        /// </summary>
        public static void StartService(bool askUserForConsent = true)
        {
            if (askUserForConsent)
            {
                // With YesNoCancel only Yes goes on; No, Cancel or closing the dialog returns
                // without touching the service.
                if (MessageBoxEx.Show(Resources.MsgBox_Service_Start, Resources.MsgBox_Service_Start_Title, MessageBoxButton.YesNoCancel, MessageBoxImage.Question) !=
                    MessageBoxResult.Yes)
                {
                    return;
                }
            }

            // A new Service instance is created on each call, so no state is kept between calls.
            Service service = new Service();
            service.Start();

            MessageBoxEx.Show(Resources.MsgBox_Service_RestartApps, Resources.MsgBox_Service_RestartApps_Title, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// stops RALDEVEX
        /// </summary>
        public static void StopService(bool askUserForConsent = true)
        {
            if (askUserForConsent)
            {
                if (MessageBoxEx.Show(Resources.MsgBox_Service_Stop, Resources.MsgBox_Service_Stop_Title, MessageBoxButton.YesNoCancel, MessageBoxImage.Hand) !=
                    MessageBoxResult.Yes)
                {
                    return;
                }
            }

            Service service = new Service();
            service.Stop();

            MessageBoxEx.Show(Resources.MsgBox_Service_RestartApps, Resources.MsgBox_Service_RestartApps_Title, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Resets the proxy
        /// </summary>
        public static void ResetProxy()
        {
            if (MessageBoxEx.Show(Resources.MsgBox_ResetProxySettings, Resources.MsgBox_ResetProxySettings_Title, MessageBoxButton.YesNoCancel, MessageBoxImage.Hand) ==
                        MessageBoxResult.Yes)
            {
                Service service = new Service();
                // The service is stopped before the proxy settings are reset; this order is kept
                // within the confirmed branch.
                service.Stop();    //Stop the proxy from running

                // The settings object is built with an empty host and zero ports, and only
                // ResetProxy(true) is called on it.
                WindowsProxySettings windowsProxy = new WindowsProxySettings("", 0, 0);
                windowsProxy.ResetProxy(true);

                // Unlike Start and Stop, this notice appears only when the user confirmed, since
                // the whole reset sits inside the Yes branch.
                MessageBoxEx.Show(Resources.MsgBox_Service_RestartApps, Resources.MsgBox_Service_RestartApps_Title, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

    }
}
