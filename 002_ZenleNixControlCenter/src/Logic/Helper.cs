namespace ZenleNix.ControlCenter.Logic
{
    internal static class Helper
    {
        /// <summary>
        /// Gets a human speakable text string that describes the type of events
        /// </summary>
        public static string MessageString(long number, string Text0, string Text1, string TextN)
        {
            // 0 and 1 get fixed texts; any other value, negatives included, is formatted into
            // TextN as {0}.
            if (number == 0)
                return Text0;
            else if (number == 1)
                return Text1;
            else
                return string.Format(TextN, number);
        }
    }
}
