/*
 * Supplies the local profile's next progression level for the Player.MaxLevel context key.
 */
using SyleRex.TG.Mediator.Config;

public static class ContextImplementation
{
    [TGContext("Player.MaxLevel")]
    public static int PlayerMaxLevel()
    {
        return MonoService<BackendService>.Instance.LocalProfile.LevelProgression.NextLevel();
    }
}
