using System;
using System.Linq;
using Xunit;
using ZenleNix.Client;
using ZenleNix.Client.SQL;
using ZenleNix.Core;

namespace ZenleNix.Tests
{
    /// <summary>
    /// The processes the service stored, as the control center's process list reads them back.
    /// </summary>
    public class ProcessReadTests
    {
        [Fact]
        public void ProcessWithoutVersionInformationReadsBackWithEmptyTexts()
        {
            TestFolder.Use();
            // MapPIDtoProcess inserts FileVersionInfo's null product name and description as they are, so the row holds NULL.
            using (var writer = new RuleDB_Writer())
            {
                writer.Init();
                writer.InsertProcess(new Process(@"C:\Tools\noversion.exe", null, null, new Version(0, 0, 0, 0)));
            }
            // ProcessList_ViewModel.Update(true) reads the list this way; Process_ViewModel.FilterMatch calls Contains on these three texts.
            // Process_ViewModel itself can't be loaded here: its ImageSource field needs WPF's PresentationCore.
            Globals.Processes.Init();

            var process = Globals.Processes.Single();
            Assert.Equal(new[] { @"C:\Tools\noversion.exe", "", "" }, new[] { process.Path, process.ProductName, process.Description });
        }
    }
}
