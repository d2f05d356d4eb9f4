/*
 * Asks the interactive user a training question by launching a separate dialog executable with
 * start arguments and turning its exit code into a UserTrainingResult. Both AskUser overloads
 * build the argument string, one from host, referrer and process details and the other from a
 * process alone, and then pass it to Ask. Ask starts the dialog through InvokeUTD and
 * StartUserFeedbackDialogApp. When the executable cannot be found, the result is
 * RALDEVEX_Command_Block instead of a decoded choice.
 */
using ZenleNix.Client;
using ZenleNix.Client.Helper;
using System;
using System.IO;
using ZenleNix.UserTraining.Logic;

namespace ZenleNix.Service.User_Interaction
{
    internal class UserFeedback
    {
        public UserTrainingResult AskUser(string hostDomain, string hostSubdomain, string referrer, Guid processGuid, int pID, bool ssl, DateTime timeStamp)
        {
            // Only the host part of the referrer goes into the dialog arguments.
            string referrerHost = DomainPath.ExtractHost(referrer);

            AppStartUserTraining appStartUTAdapter = new AppStartUserTraining();
            string prodName = "";
            string progPath = "";
            string description = "";
            // An empty Guid or an unknown process leaves the product name, path and description as
            // empty strings.
            if (processGuid != Guid.Empty)
            {
                Core.Process p = Globals.Processes.Find(processGuid);
                if (p != null)
                {
                    prodName = p.ProductName;
                    progPath = p.Path;
                    description = p.Description;
                }
            }
            string debugInfo = "";
            // With the setting on, the dialog receives the process Guid and the PID on two lines;
            // otherwise debugInfo stays empty.
            if (Config.Settings.ShowDebugInfoinUTD)
            {
                debugInfo += processGuid.ToString() + "\n";
                debugInfo += "PID: " + pID.ToString();
            }

            string arguments = appStartUTAdapter.CreateStartArgument(hostDomain,
                                                 hostSubdomain,
                                                 referrerHost,
                                                 prodName,
                                                 progPath,
                                                 description,
                                                 ssl,
                                                 debugInfo,
                                                 timeStamp);
            return Ask(arguments);
        }

        /// <summary>
        /// The program question about a process that is neither allowed nor blocked.
        /// </summary>
        public UserTrainingResult AskUser(Core.Process process, DateTime timeStamp)
        {
            return Ask(new AppStartUserTraining().CreateStartArgument(process, timeStamp));
        }

        private UserTrainingResult Ask(string arguments)
        {
            UserTrainingResult utr = new UserTrainingResult();

            uint exitCode = 0;
            // The exit code is decoded only when the launch reports success; any false return,
            // including a missing executable, becomes Block.
            if (InvokeUTD(arguments, out exitCode))
            {
                utr.DecodeResult(exitCode);
            }
            else
            {
                utr.UserChoice = UserTrainingResult.UserChoiceEnum.RALDEVEX_Command_Block;
            }
            return utr;
        }




        private bool InvokeUTD(string arguments, out uint exitCode)
        {
            try
            {
                return StartUserFeedbackDialogApp(arguments,
                                           out exitCode);
            }
            catch (FileNotFoundException ex)
            {
                Log.Error(ex);
                // Only FileNotFoundException is caught here, so other launch errors propagate to
                // the caller.
                exitCode = 0;
                return false;
            }
        }


        private bool StartUserFeedbackDialogApp(string arguments,
                                         out uint exitCode)
        {
            string filename = "TORRIRIO.exe";
            string applicationFolder = Config.GetStartupFolder();
            // The startup folder is searched first, then the bin subfolder of the working folder.
            // The paths are joined by plain concatenation, so each folder must end with a
            // separator.
            if (!File.Exists(applicationFolder + filename))
            {
                applicationFolder = Config.GetWorkingFolder() + @"bin\";
                if (!File.Exists(applicationFolder + filename))
                {
                    throw new FileNotFoundException("Application for User Training not found in folder: " + applicationFolder);
                }
            }

            ProcessExtended p = new ProcessExtended(applicationFolder + filename, arguments, applicationFolder);
            // The result of RunImpersonated is used as the launch result, and it also fills
            // exitCode.
            return p.RunImpersonated(out exitCode, true);
        }
    }
}
