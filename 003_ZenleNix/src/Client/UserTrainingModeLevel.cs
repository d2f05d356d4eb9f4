namespace ZenleNix.Client
{
	/// <summary>
	/// What the service does with a request to an unknown server while user training is on: ask the
	/// user, or allow it. The control center names the values AskAlways/AllowAlways, the service
	/// AskMe/AutoAllow.
	/// </summary>
	public enum UserTrainingModeLevel
	{
		AskAlways,
		AllowAlways,
		AskMe = AskAlways,
		AutoAllow = AllowAlways
	}
}
