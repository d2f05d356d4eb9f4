using System;

namespace ZenleNix.ControlCenter
{
    /// <summary>
    /// Short date texts for the statistics lists.
    /// </summary>
    public static class DateTimeEx
    {
        /// <summary>
        /// A time of today shows as the time only, any other as date and time, both in the current
        /// culture.
        /// </summary>
        public static string GetPrettyDateTime(DateTime dateTime)
        {
            if (dateTime.Date == DateTime.Today)
                return dateTime.ToShortTimeString();
            return dateTime.ToShortDateString() + " " + dateTime.ToShortTimeString();
        }
    }
}
