namespace FlowTest
{
	/// <summary>
	/// State of a scripted flow test: whether one runs (its analytics are tagged) and the level file
	/// it plays in place of the selected one.
	/// </summary>
	public class FlowTestRunner
	{
		public static bool IsRunning;
		public static string TestLevel;
	}
}
