using SharedCore;

/// <summary>
/// The event path's final perfect chest (IsFinalPerfectChest): it opens as the regular chest does, once every level of
/// the event path has three stars.
/// </summary>
public class LTLEPerfectChestNode : LTLERegularChestNode
{
    public override bool IsComplete()
    {
        var eventRegionsAssistant = RegionsAssistant.Instance as EventRegionsAssistant;

        // Every level completed, with its three stars: 15 levels need 45.
        return base.IsComplete() && PlayerProfile.StarsCollectedOnProgressionRegion(
                   MonoService<LimitedTimeEventAssistant>.Instance.GetProgressionForEvent(EventId, LimitedTimeEventAssistant.EventType.LTLE),
                   1, eventRegionsAssistant.LevelsForEventRegion) >= eventRegionsAssistant.LevelsForEventRegion * Region.MaxStarsPerLevel;
    }
}
