using System;

namespace ZenleNix.Client
{
    /// <summary>
    /// Event data carrying one text, such as the description of a new proxy connection.
    /// </summary>
    public class StringEventArgs : EventArgs
    {
        public StringEventArgs(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }
}
