namespace ZenleNix.ControlCenter.UI_Elements.Controls
{
    /// <summary>
    /// What a StatsButton counts; it picks the texts of its second line.
    /// </summary>
    public enum StatsType
    {
        Rules,
        Bytes,
        Processes
    }
}
