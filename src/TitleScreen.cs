using SharedCore;

/// <summary>
/// The title page. Play records the progress the player starts with and goes on to the first
/// level (first launch) or to the map.
/// </summary>
public class TitleScreen : CPanel
{
	public static TitleScreen Instance;

	/// <summary>Loads the title still waits for; the preload scene waits until none is left.</summary>
	public static int LoadingRequests;

	/// <summary>The highest main-path level completed when Play was pressed.</summary>
	public static int MaxCompletedLevelOnPlay;

	void Awake()
	{
		Instance = this;
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		// The SDK's services are up by now: the timed events downloaded since the start are taken in.
		LimitedTimeEventAssistant.OnPlayEnabled();
		Messenger.Broadcast("TitlePlayButtonShown");
	}

	public void OnPlayButtonClick()
	{
		MaxCompletedLevelOnPlay = MonoService<ProfileAssistant>.Instance.LocalProfile.LevelProgression.MaxCompletedLevel();
		Messenger.Broadcast("TitlePlayButtonClickedEvent");
		if (GamePreloadScene.isFirstAppFlow)
			LevelLoaderAssistant.Instance.StartFirstGameFlow();
		else
		{
			MonoService<UIAssistant>.Instance.ShowMap(false);
			Messenger.Broadcast(Map3DUIAssistant.OnMapShowed);
		}
	}
}
