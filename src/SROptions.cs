/// <summary>
/// The game's own debug-panel values. The SRDebugger plug-in supplies the rest of this partial
/// class and its Current instance; these are the tunables the board reads for chip falls.
/// </summary>
public partial class SROptions
{
	/// <summary>Seconds a chip takes to settle into a slot; a chip placed without falling is backdated by this.</summary>
	public float ChipFallTime { get; set; } = 0.3f;

	/// <summary>Top falling speed of a chip, in world units per second.</summary>
	public float VelocityLimit { get; set; } = 18f;

	/// <summary>Falling acceleration, in world units per second squared.</summary>
	public float Acceleration { get; set; } = 60f;

	public float ChipFallSpeedMultiplier { get; set; } = 1f;

	/// <summary>When set, a chip leaves its slot as soon as its destruction starts instead of when it is recycled.</summary>
	public bool ChipRemoveImmediately { get; set; }

	/// <summary>When set, the experiment file downloads are sent to a broken address, to try the offline path.</summary>
	public bool BreakExperimentFileDownload { get; set; }
}
