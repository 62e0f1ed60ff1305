// Stand-in for UnityEngine (editor gizmos and profiler): gizmos are drawn only in the editor, so calls keep the colour and draw
// nothing; the profiler keeps its setting.
namespace UnityEngine
{
	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static void DrawLine(Vector3 from, Vector3 to) { }
	}

	public static class Profiler
	{
		public static int maxNumberOfSamplesPerFrame { get; set; }
	}
}
