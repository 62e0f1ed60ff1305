/// <summary>
/// Messenger message names about the map view.
/// </summary>
public static class MapEvents
{
    /// <summary>Broadcast once a newly shown map is ready for its camera to zoom in.</summary>
    public static readonly string OnCameraZoomIn = "MapEvents.OnCameraZoomIn";
}
