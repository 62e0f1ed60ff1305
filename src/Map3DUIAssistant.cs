/// <summary>
/// Messenger message names of the 3D map's UI.
/// </summary>
public static class Map3DUIAssistant
{
    /// <summary>Broadcast once a map scene has been loaded and shown.</summary>
    public static readonly string OnMapShowed = "Map3DUIAssistant.OnMapShowed";
}
