/*
 * Turns exceptions into an error dialog for the user. Both public ReportToUser overloads take the
 * caller's member name, file path and line number from caller-info attributes, format them into a
 * tracing string and pass everything to ShowMessage, which logs the error and shows a modal
 * message box. For a FaultException the message text comes from ExtractFaultException, which reads
 * the fault's detail, instead of from the exception's own message.
 */
using System.Runtime.CompilerServices;
using System.ServiceModel;
using ZenleNix.Client;
using System;

namespace ZenleNix.ControlCenter.Logic
{
    /// <summary>
    /// Exception handler
    /// </summary>
    public static class ExceptionHandler
    {
        #region "Public methods"

        /// <summary>
        /// C# fills memberName, sourceFilePath and sourceLineNumber at each call site, so callers
        /// should leave them out; passing values would replace the real location in the tracing
        /// text.
        /// </summary>
        public static void ReportToUser(FaultException ex, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            // Show message
            ShowMessage(ex, TracingInfo(memberName, sourceFilePath, sourceLineNumber), ExtractFaultException(ex));
        }

        /// <summary>
        /// message and caption are optional overrides; leaving them null makes ShowMessage use
        /// ex.Message and the default title resource.
        /// </summary>
        public static void ReportToUser(Exception ex, string message = null, string caption = null,
            [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0)
        {
            // Show message
            ShowMessage(ex, TracingInfo(memberName, sourceFilePath, sourceLineNumber), message, caption);
        }

        #endregion

        #region "Private methods"

        private static void ShowMessage(Exception ex, string tracing, string message = null, string caption = null)
        {
            // Check if non overridden values is null set them to default values
            if (caption == null)
                caption = Properties.Resources.ExceptionHandler_DefaultTitle;
            // The log entry gets the plain message, without the tracing text that is added only to
            // the dialog.
            if (message == null)
                message = ex.Message;

            // Log error
            Log.Error(ex, message);

            // Convert arguments into a message
            string messageText = string.Format(Properties.Resources.ExceptionHandler_Text_Template, message, tracing);

            // Show message
            MessageBoxEx.Show(messageText, caption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        }

        private static string TracingInfo(string memberName, string sourceFilePath, int sourceLineNumber)
        {
            // Gather tracing information
            return string.Format(Properties.Resources.ExceptionHandler_Tracing_Template, memberName, sourceFilePath, sourceLineNumber);
        }

        private static string ExtractFaultException(FaultException ex)
        {
            // This method tries to extract an exception from a FaultException 

            string faultDescription = "FaultException: " + ex.Message;

            // The fault is turned into a MessageFault so that any detail it carries can be read as
            // XML.
            System.ServiceModel.Channels.MessageFault messageFault = ex.CreateMessageFault();

            if (messageFault.HasDetail)
            {
                System.Xml.XmlReader reader = messageFault.GetReaderAtDetailContents();

                // reader.Name is the name of the detail's root element; it is written into the
                // text and also picks the case below.
                faultDescription += string.Format("\n\nType: {0}\nStack Trace: ", reader.Name);

                switch (reader.Name)
                {
                    case "ServiceFault":
                        faultDescription += messageFault.GetDetail<Core.Helper.ServiceFault>().Message;
                        break;

                    case "ExceptionDetail":
                        faultDescription += messageFault.GetDetail<ExceptionDetail>().StackTrace;
                        break;

                    default:

                        // For any other detail type, the reader moves forward until it reaches an
                        // element named StackTraceString; if there is none, Read stops at the end
                        // and ReadInnerXml adds an empty string.
                        while (reader.Read())
                        {
                            if (reader.Name == "StackTraceString")
                                break;
                            
                        }
                        faultDescription += reader.ReadInnerXml();
                        break;
                }

            }


            return faultDescription;
        }

        #endregion



    }
}
