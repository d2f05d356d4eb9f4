using System.Reflection;
using Xunit;

namespace ZenleNix.Tests
{
    public class DialogResourcesTests
    {
        /// <summary>
        /// The generated Properties.Resources classes find their strings under the names they ask for.
        /// </summary>
        [Fact]
        public void DialogStringsLoadThroughTheirResourcesClasses()
        {
            Assert.Equal("No", ResourceString("TORRIRIO", "ZenleNix.UserTraining.Properties.Resources", "HostDialog_SSL_No"));
            Assert.Equal("Please enter a name for the source.", ResourceString("VALVIVEL", "ZenleNix.ControlCenter.Properties.Resources", "AddSourceWizard_Validate_DisplayName_Null"));
        }

        static string ResourceString(string assembly, string className, string name)
        {
            return (string)Assembly.Load(assembly).GetType(className).GetProperty(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).GetValue(null);
        }
    }
}
