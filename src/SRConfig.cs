/// <summary>
/// Gameplay timing values shown in the debug panel's configuration tab. One shared instance.
/// </summary>
public class SRConfig
{
	static SRConfig _current;
	public static SRConfig Current { get { return _current ?? (_current = new SRConfig()); } }

	/// <summary>
	/// A generator waits until the chip two slots down has travelled this fraction of the slot
	/// distance before it spawns again.
	/// </summary>
	public float ChipSpawnDelayMultiplier { get; set; } = 0.5f;

	/// <summary>Pointer travel, as a fraction of the mean screen side, past which a drag is no click.</summary>
	public float DragDistanceToPreventButtonClick { get; set; } = 0.02f;

	/// <summary>Seconds a superfood takes to fly down onto the board.</summary>
	public float SuperFoodFlydownTime { get; set; } = 1f;
}
