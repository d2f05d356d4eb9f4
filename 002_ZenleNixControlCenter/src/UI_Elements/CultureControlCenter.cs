/*
 * Static helpers that link the control center's localized resources to shared client code. One
 * method switches the UI culture while the program runs. The other copies localized default names
 * and comments for categories and for the default, user-training and automatic-learning sources
 * into DefaultDisplayNames. CultureHasChanged is a public flag with no logic here.
 */
using ZenleNix.ControlCenter.Properties;
using ZenleNix.Client;
using ZenleNix.Client.User_Interface;

namespace ZenleNix.ControlCenter.UI_Elements
{
    public static class CultureControlCenter
    {
        public static bool CultureHasChanged = false;

        public static void ChangeCurrentCultureWhileRunning(string culture)
        {
            UICulture.SetCurrentCulture(culture);
        }

        /// <summary>
        /// The strings are copied, so they reflect the resources at the time of the call and must
        /// be copied again to pick up later changes.
        /// </summary>
        public static void InitDisplayNames()
        {
            DefaultDisplayNames.CategoryName = Resources.Category_Default_Name;
            DefaultDisplayNames.CategoryComment = Resources.Category_Default_Comment;

            DefaultDisplayNames.SourceName = Resources.Source_Default_Name;
            DefaultDisplayNames.SourceComment = Resources.Source_Default_Comment;

            DefaultDisplayNames.UserTrainingSourceName = Resources.UserTrainingSource_Default_Name;
            DefaultDisplayNames.UserTrainingSourceComment = Resources.UserTrainingSource_Default_Comment;

            DefaultDisplayNames.AutomaticLearningSourceName = Resources.AutomaticLearningSource_Default_Name;
            DefaultDisplayNames.AutomaticLearningSourceComment = Resources.AutomaticLearningSource_Default_Comment; 
        }
    }
}
