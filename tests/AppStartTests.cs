using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using ZenleNix.Client;

namespace ZenleNix.Tests
{
    public class AppStartTests
    {
        /// <summary>
        /// The command line split as Windows does for quoted tokens.
        /// </summary>
        private static string[] Split(string commandLine)
        {
            return Regex.Matches(commandLine, "\"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
        }

        [Fact]
        public void ControlCenterAndDiagnosticsArguments()
        {
            var controlCenter = new AppStartControlCenter();
            Assert.True(controlCenter.ParseParameters(Split(AppStartControlCenter.CreateStartArgument(AppStartControlCenter.PARAMETER_SERVICE_RESET))));
            Assert.Equal(AppStartControlCenter.Parameters.ArgType.Network_Reset_Proxy, controlCenter.Param.Type);
            Assert.True(new AppStartControlCenter().ParseParameters(new string[0]));
            Assert.False(new AppStartControlCenter().ParseParameters(new[] { "/service:restart" }));
            Assert.False(new AppStartControlCenter().ParseParameters(new[] { "/service:stop", "/debug" }));
            // The control center relaunches itself with "/admin" (MainWindow.StartApp), which opens the window.
            var relaunch = new AppStartControlCenter();
            Assert.True(relaunch.ParseParameters(new[] { "/admin" }));
            Assert.Equal(AppStartControlCenter.Parameters.ArgType.Undefined, relaunch.Param.Type);

            var diagnostics = new AppStartDiagnostics();
            Assert.True(diagnostics.ParseParameters(new[] { AppStartDiagnostics.PARAMETER_AUTOSTART }));
            Assert.True(diagnostics.Param.AutoStart);
            diagnostics = new AppStartDiagnostics();
            Assert.True(diagnostics.ParseParameters(Split(AppStartDiagnostics.CreateStartArgument())));
            Assert.True(diagnostics.Param.AutoStart);
            Assert.False(new AppStartDiagnostics().ParseParameters(new[] { "/hidden" }));
        }

        [Fact]
        public void UserTrainingArgumentsAreReadBack()
        {
            var time = new DateTime(2024, 5, 6, 7, 8, 9, 123);
            string host = new AppStartUserTraining().CreateStartArgument("example.com", "www", "http://ref.example.org/a", "browser.exe", @"C:\Program Files\browser.exe", "Web Browser", true, "", time);

            var parser = new AppStartUserTraining();
            Assert.True(parser.ParseParameters(Split(host)));
            Assert.Equal(AppStartUserTraining.Parameters.ArgType.Host, parser.Param.Type);
            Assert.Equal("example.com", parser.Param.HostDomain);
            Assert.Equal("www", parser.Param.HostSubdomain);
            Assert.Equal("http://ref.example.org/a", parser.Param.Referrer);
            Assert.Equal(@"C:\Program Files\browser.exe", parser.Param.ProcessPath);
            Assert.Equal("Web Browser", parser.Param.ProcessDescription);
            Assert.True(parser.Param.SSL);
            Assert.Equal(time, parser.Param.TimeStamp);

            var process = new ZenleNix.Core.Process(@"C:\Apps\mail.exe", "Mail", "Mail client", new Version(1, 0));
            parser = new AppStartUserTraining();
            Assert.True(parser.ParseParameters(Split(new AppStartUserTraining().CreateStartArgument(process, time))));
            Assert.Equal(AppStartUserTraining.Parameters.ArgType.Process, parser.Param.Type);
            Assert.Equal(@"C:\Apps\mail.exe", parser.Param.ProcessName);

            Assert.False(new AppStartUserTraining().ParseParameters(new string[0]));
            Assert.False(new AppStartUserTraining().ParseParameters(new[] { "/host:example.com" }));
            Assert.False(new AppStartUserTraining().ParseParameters(new[] { "/type:host", "/port:80" }));
            Assert.False(new AppStartUserTraining().ParseParameters(new[] { "/type:dialog" }));
        }

        [Fact]
        public void ProgramWithoutVersionInformationIsAskedWithItsPath()
        {
            RuleDatabaseTests.InitDatabase();
            // The test host's executable (mono-sgen under Mono) has no version resource.
            var process = Globals.Processes.MapPIDtoProcess(System.Diagnostics.Process.GetCurrentProcess().Id);
            var parser = new AppStartUserTraining();
            Assert.True(parser.ParseParameters(Split(parser.CreateStartArgument(process, DateTime.Now))));
            Assert.Equal(process.Path, parser.Param.ProcessPath);

            // The host question, with the process fields as UserFeedback.AskUser passes them.
            parser = new AppStartUserTraining();
            Assert.True(parser.ParseParameters(Split(parser.CreateStartArgument("example.com", "www", "", process.ProductName, process.Path, process.Description, false, "", DateTime.Now))));
            Assert.Equal(process.Path, parser.Param.ProcessPath);
        }
    }
}
