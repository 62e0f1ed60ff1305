/// <summary>
/// This is a separate delegate type from SRAbTestPropertyChanged and SRConfigPropertyChanged, so
/// their handlers are not interchangeable.
/// </summary>
public delegate void SRTestPropertyChanged(object sender, string propertyName);

/// <summary>Debug-panel settings for testing levels from the in-game editor.</summary>
public class SRTest
{
	/// <summary>When set, a level restarted from the editor starts without its intro dialogs.</summary>
	public static bool _instantBoardTransitionsInFileBrowser;
}
