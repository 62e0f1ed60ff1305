/// <summary>
/// Whether a level sits on the main path or the challenge path.
/// </summary>
public enum LevelPathType
{
    MainPath,
    ChallengePath,
}
