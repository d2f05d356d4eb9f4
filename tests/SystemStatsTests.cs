using System;
using Xunit;
using ZenleNix.Client;
using ZenleNix.Client.SQL;

namespace ZenleNix.Tests
{
    public class SystemStatsTests
    {
        [Fact]
        public void SystemStatsReadsTheLastTimesTheWriterAdds()
        {
            TestFolder.Use();
            SystemStats.RefreshServiceStartTime();
            Assert.Null(SystemStats.ServiceStartTime);

            DateTime start = DateTime.Now.AddHours(-2), resume = DateTime.Now.AddHours(-1), stop = DateTime.Now;
            using (var writer = new SystemDB_Writer())
            {
                writer.InsertServiceStart(start.AddDays(-1));
                writer.InsertServiceStart(start);
                writer.InsertPowerSuspend(resume.AddMinutes(-5), "Suspend");
                writer.InsertPowerResume(resume, "ResumeSuspend");
                writer.InsertServiceStop(stop, "Shutdown");
            }

            SystemStats.RefreshServiceStartTime();
            SystemStats.RefreshServiceStopTime();
            Assert.Equal(start, SystemStats.ServiceStartTime);
            Assert.Equal(resume, SystemStats.StartTime);
            Assert.Equal(stop, SystemStats.ServiceStopTime);
        }
    }
}
