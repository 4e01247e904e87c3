namespace Reporter
{
    public enum KpiType
    {
        Engagement,
        Purchases,
        Views,
        UserViews,
        ReadsVsViews,
        Interactions,
        TimeSpent
    }

    /// <summary>
    /// How a top list's bar scale is read: a share of the list's total, or a 0-1 ratio.
    /// </summary>
    public enum KpiScaleType
    {
        PercentageOfTotal,
        PercentageZeroToHundred
    }
}
