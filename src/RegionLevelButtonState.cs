/// <summary>
/// A region's level button is locked, unlocked or completed.
/// </summary>
public enum RegionLevelButtonState
{
    Locked,
    Unlocked,
    Completed,
}
