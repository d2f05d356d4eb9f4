using System;
using System.Linq;
using System.Text.RegularExpressions;
using ZenleNix.Client;
using ZenleNix.UserTraining.Logic;
using Xunit;

namespace ZenleNix.Tests
{
    public class UserTrainingTests
    {
        [Fact]
        public void ServiceArgumentsReachTheDialog()
        {
            var time = new DateTime(2026, 12, 14, 9, 30, 15, 123);
            string line = new AppStartUserTraining().CreateStartArgument("example.com", "www.", "ref.org",
                "Browser", "/apps/browser.exe", "A web browser", true, "PID: 42", time);
            // The command line as Windows hands it to the program: one argument per quoted token.
            string[] args = Regex.Matches(line, "\"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();

            var app = new AppStartUserTraining();
            Assert.True(app.ParseParameters(args));
            var p = app.Param;
            Assert.Equal(AppStartUserTraining.Parameters.ArgType.Host, p.Type);
            Assert.Equal(new[] { "example.com", "www.", "ref.org", "Browser", "/apps/browser.exe", "A web browser", "PID: 42" },
                new[] { p.HostDomain, p.HostSubdomain, p.Referrer, p.ProcessName, p.ProcessPath, p.ProcessDescription, p.Debug });
            Assert.True(p.SSL);
            Assert.Equal(time, p.TimeStamp);

            Assert.False(new AppStartUserTraining().ParseParameters(new string[0]));
            Assert.False(new AppStartUserTraining().ParseParameters(new[] { "/type:host", "/colour:red" }));
            Assert.False(new AppStartUserTraining().ParseParameters(new[] { "/type:window" }));
        }

        [Fact]
        public void ExitCodeCarriesChoiceAndFlags()
        {
            foreach (UserTrainingResult.UserChoiceEnum choice in Enum.GetValues(typeof(UserTrainingResult.UserChoiceEnum)))
                for (int flags = 0; flags < 8; flags++)
                {
                    var sent = new UserTrainingResult { UserChoice = choice, AllHosts = (flags & 1) != 0, AllConnections = (flags & 2) != 0, AllProcesses = (flags & 4) != 0 };
                    var read = new UserTrainingResult();
                    read.DecodeResult(sent.EncodeResult());
                    Assert.Equal(new object[] { choice, sent.AllHosts, sent.AllConnections, sent.AllProcesses },
                        new object[] { read.UserChoice, read.AllHosts, read.AllConnections, read.AllProcesses });
                }

            // A dialog closed without a button leaves the default, which the service ignores.
            var closed = new UserTrainingResult();
            closed.DecodeResult(new UserTrainingResult().EncodeResult());
            Assert.Equal(UserTrainingResult.UserChoiceEnum.RALDEVEX_Command_Ignore, closed.UserChoice);
            Assert.Equal(UserTrainingResult.UserChoiceEnum.RALDEVEX_Command_Allow_SSL, UserTrainingResult.UserChoiceEnum.Allow);
            // The dialogs' Block (Deny) reaches the service as the choice that writes a block rule.
            Assert.Equal(UserTrainingResult.UserChoiceEnum.RALDEVEX_Command_Allow_All, UserTrainingResult.UserChoiceEnum.Deny);
        }
    }
}
