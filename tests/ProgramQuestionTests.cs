using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xunit;
using ZenleNix.Client;
using ZenleNix.Client.SQL;
using ZenleNix.Core;
using ZenleNix.Service;
using ZenleNix.UserTraining.Logic;

namespace ZenleNix.Tests
{
    public class ProgramQuestionTests
    {
        [Fact]
        public void UndecidedProcessIsAskedBeforeTheRulesAndItsAnswerDecidesIt()
        {
            TestFolder.Use();
            using (var writer = new RuleDB_Writer())
                writer.Init();
            Globals.Init();
            Config.Settings.UserTrainingMode_Process = true;
            var process = new Core.Process("/opt/new", "", "", new Version(1, 0));
            Core.Process added;
            Globals.Processes.TryAddProcess(process, out added, false);
            Globals.Rules.InsertUserRule(new Rule("blocked.test/@", Globals.DefaultCategory, Globals.DefaultSource, RuleAction.Rule_Blocked));

            // The request waits for the dialog lock, so the question is reached; the dialog cannot
            // be started here, so the process stays undecided and the rules decide.
            object dialogLock = typeof(InterceptRequest).GetField("userTrainingDialogLock", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            RuleAction result = RuleAction.None;
            var asking = new Thread(() => result = new InterceptRequest(process.Guid, 1).Check("blocked.test", 80, false, "/", ""));
            lock (dialogLock)
            {
                asking.Start();
                Assert.False(asking.Join(500));
            }
            asking.Join();
            Assert.Equal(RuleAction.Rule_Blocked, result);
            Assert.Null(process.Enabled);

            // Block, then Allow, as the service decodes them from the dialog's exit code.
            MethodInfo answer = typeof(InterceptRequest).GetMethod("SetProcessEnabled", BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (var choice in new[] { Tuple.Create(UserTrainingResult.UserChoiceEnum.Deny, false, RuleAction.Process_Blocked), Tuple.Create(UserTrainingResult.UserChoiceEnum.Allow, true, RuleAction.Process_Allowed) })
            {
                var decoded = new UserTrainingResult();
                decoded.DecodeResult(new UserTrainingResult { UserChoice = choice.Item1 }.EncodeResult());
                Assert.Equal(choice.Item3, answer.Invoke(new InterceptRequest(process.Guid, 1), new object[] { process, decoded }));
                Assert.Equal(choice.Item2, Globals.Processes.Find(process.Guid).Enabled);
                using (var reader = new RuleDB_Reader())
                    Assert.Equal(choice.Item2, reader.GetProcessesFromDB().Single().Enabled);
            }
            // Decided, the process is asked no more and wins over the block rule.
            Assert.Equal(RuleAction.Process_Allowed, new InterceptRequest(process.Guid, 1).Check("blocked.test", 80, false, "/", ""));
        }
    }
}
