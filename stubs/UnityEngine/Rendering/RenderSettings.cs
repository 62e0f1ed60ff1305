// Stand-in for UnityEngine (rendering): the scene's lighting settings, kept as set; a scene here has no baked lightmaps.
namespace UnityEngine
{
	public static class RenderSettings
	{
		public static Color ambientSkyColor { get; set; }
		public static Color ambientEquatorColor { get; set; }
		public static Color ambientGroundColor { get; set; }
	}

	public sealed class LightmapData
	{
		public Texture2D lightmapFar { get; set; }
	}

	public static class LightmapSettings
	{
		public static LightmapData[] lightmaps { get; set; } = new LightmapData[0];
	}
}
