using System.Linq;
using SharedCore;

/// <summary>
/// The regions assistant of the main map (the main path's regions; RegionsAssistant holds its
/// behaviour), with what other parts ask of the main path: what is left to play on it and the way
/// back to it from an event map.
/// </summary>
public class MainRegionsAssistant : RegionsAssistant
{
    /// <summary>Levels of the map not yet completed on the main path.</summary>
    public static int LevelsLeftOnAllRegions()
    {
        int last = Instance.GetLastAvailableLevelid();
        var progression = MonoService<ProfileAssistant>.Instance.LocalProfile.LevelProgression;
        return Enumerable.Range(1, last).Count(id => !progression.Data.ContainsKey(id) || !progression.Data[id].HasBeatenLevel());
    }

    /// <summary>Stars still to win on the map's levels of the main path.</summary>
    public static int StarsLeftOnAllRegions()
    {
        int last = Instance.GetLastAvailableLevelid();
        var progression = MonoService<ProfileAssistant>.Instance.LocalProfile.LevelProgression;
        return last * Region.MaxStarsPerLevel - PlayerProfile.StarsCollectedOnProgressionRegion(progression, 1, last);
    }

    /// <summary>
    /// Leaves the event map (unloadSceneName) for the main map: the map's running tasks stop, the
    /// main path becomes the active one again, and the main map loads and shows; its MapAssistant
    /// then zooms to the avatar's region.
    /// </summary>
    public static void LoadToAvatarRegion(string unloadSceneName)
    {
        if (MapTiming.Instance)
        {
            MapTiming.Instance.root.task.cancel();
        }
        var profile = MonoService<ProfileAssistant>.Instance.LocalProfile;
        profile.ActiveProgressionPath = profile.LevelProgression;

        SceneLoader.UnloadLastLoadedScene(priority: true);
        MonoService<AsyncSceneLoadAssistant>.Instance[unloadSceneName].Unload();
        string mapScene = Game.GetMapSceneName;
        MonoService<AsyncSceneLoadAssistant>.Instance[mapScene].Load(() =>
        {
            SceneLoader.SetSceneActiveSave(mapScene);
            MonoService<UIAssistant>.Instance.ShowMap(false);
            Messenger.Broadcast(MapEvents.OnCameraZoomIn);
            Messenger.Broadcast(Map3DUIAssistant.OnMapShowed);
        });
    }
}
