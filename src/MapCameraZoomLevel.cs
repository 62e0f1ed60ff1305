/// <summary>
/// Two map camera zoom states: zoomed out (0) and zoomed in (1).
/// </summary>
public enum MapCameraZoomLevel
{
	ZoomOut,
	ZoomIn
}
