// Stand-in for SRDebugger (SROptions, the plug-in's part of the options class): the one options object. The game
// declares the rest of the partial class in src/SROptions.cs, so this file is compiled into the game (src/Game.csproj
// links it) and kept out of the stand-in library.
public partial class SROptions
{
	public static SROptions Current { get; } = new SROptions();
}
