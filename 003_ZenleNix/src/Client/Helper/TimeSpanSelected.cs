using System;

namespace ZenleNix.Client.Helper
{
    /// <summary>
    /// A time range to show statistics and log entries for. The range ends now, except Yesterday,
    /// which ends at midnight today; All has no bounds. TicksMetric is the width of one time slot
    /// when entries of the range are counted by time.
    /// </summary>
    public class TimeSpanSelected
    {
        public enum Range
        {
            All,
            Last15Minutes,
            LastHour,
            Last8Hours,
            Last24Hours,
            Today,
            Yesterday,
            LastWeek,
            LastMonth,
            Last_3_Month,
            min15 = Last15Minutes
        }

        private readonly Range SelectedRange;

        public TimeSpanSelected(Range range)
        {
            SelectedRange = range;
        }

        public bool HasMinTimeSpan
        {
            get { return SelectedRange != Range.All; }
        }

        public bool HasMaxTimeSpan
        {
            get { return SelectedRange == Range.Yesterday; }
        }

        public DateTime GetMinTimeStamp()
        {
            switch (SelectedRange)
            {
                case Range.Last15Minutes: return DateTime.Now.AddMinutes(-15);
                case Range.LastHour: return DateTime.Now.AddHours(-1);
                case Range.Last8Hours: return DateTime.Now.AddHours(-8);
                case Range.Last24Hours: return DateTime.Now.AddHours(-24);
                case Range.Today: return DateTime.Today;
                case Range.Yesterday: return DateTime.Today.AddDays(-1);
                case Range.LastWeek: return DateTime.Now.AddDays(-7);
                case Range.LastMonth: return DateTime.Now.AddDays(-28);
                case Range.Last_3_Month: return DateTime.Now.AddMonths(-3);
                default: return DateTime.MinValue;
            }
        }

        public DateTime GetMaxTimeStamp()
        {
            return SelectedRange == Range.Yesterday ? DateTime.Today : DateTime.Now;
        }

        public long TicksMetric
        {
            get
            {
                switch (SelectedRange)
                {
                    case Range.Last15Minutes: return TimeSpan.TicksPerMinute;
                    case Range.LastHour: return 5 * TimeSpan.TicksPerMinute;
                    case Range.Last8Hours:
                    case Range.Last24Hours:
                    case Range.Today:
                    case Range.Yesterday: return TimeSpan.TicksPerHour;
                    default: return TimeSpan.TicksPerDay;
                }
            }
        }
    }
}
