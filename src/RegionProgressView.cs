/// <summary>
/// The region progress page ("MapScreenRegionProgressView"). Its star shoots the next Happy Monster
/// factory; map flows wait while the page shows or hides or while the star flies.
/// </summary>
public class RegionProgressView : CPanel
{
	/// <summary>Messenger event (argument: the factory) sent when the star hits a factory.</summary>
	public const string FactoryDestroyEvent = "RegionProgressView.FactoryDestroyEvent";

	public static RegionProgressView Instance;

	public StarFactoryAttackAnimation starFactoryAttackAnimation;

	public bool Animating
	{
		get { return IsPlaying || (starFactoryAttackAnimation && starFactoryAttackAnimation.IsShooting); }
	}

	void Awake()
	{
		Instance = this;
	}

	void OnDestroy()
	{
		if (Instance == this)
			Instance = null;
	}
}
