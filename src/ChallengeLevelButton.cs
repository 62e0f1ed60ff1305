/// <summary>
/// A level node of a region's challenge path (made by ChallengePaths); only the path's current
/// level can be played.
/// </summary>
public class ChallengeLevelButton : LevelButton
{
    protected override bool IsLocked()
    {
        var path = GetComponentInParent<ChallengePaths>();
        return !path || path.IsButtonLocked(this);
    }
}
