/// <summary>
/// Messenger names of the world view's event region progress.
/// </summary>
public static class WorldRegionProgressLimitedTimeEvent
{
    /// <summary>Broadcast with a ReferenceValue&lt;string&gt; holding a region's name key, which listeners may replace.</summary>
    public static readonly string LimitedTimeEventRegionNameSetEvent = "WorldRegionProgressLimitedTimeEvent.LimitedTimeEventRegionNameSetEvent";
}
