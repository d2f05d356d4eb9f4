using System.Windows;
using ZenleNix.Client;
using ZenleNix.UserTraining.Logic;

namespace ZenleNix.UserTraining
{
    /// <summary>
    /// Started by the service with the request's details; shows the dialog for them and exits with
    /// the encoded UserTrainingResult, which the service decodes. Invalid arguments show nothing and
    /// exit with the default choice.
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            UserTrainingResult result = new UserTrainingResult();
            AppStartUserTraining appStart = new AppStartUserTraining();

            if (appStart.ParseParameters(e.Args))
            {
                if (appStart.Param.Type == AppStartUserTraining.Parameters.ArgType.Host)
                    new HostDialog(appStart.Param, ref result).ShowDialog();
                else if (appStart.Param.Type == AppStartUserTraining.Parameters.ArgType.Process)
                    new ProcessDialog(appStart.Param, ref result).ShowDialog();
            }

            Shutdown((int)result.EncodeResult());
        }
    }
}
