
namespace ZenleNix.Client
{
	/// <summary>
	/// All names start empty and are expected to be filled in before default categories and sources
	/// are created.
	/// </summary>
	public static class DefaultDisplayNames
	{
		//moved these from Category.cs and Source.cs so it just has to be maintained in one place, not every place we create a default source or categroey
		public static string CategoryName = "";
		public static string CategoryComment = "";
		public static string SourceName = "";
		public static string SourceComment = "";
		public static string UserTrainingSourceName = "";
		public static string UserTrainingSourceComment = "";
		public static string AutomaticLearningSourceName = "";
		public static string AutomaticLearningSourceComment = "";

	}//end class
}//end namespace
