using SharedCore;

/// <summary>
/// The loading page shown while a level loads. Assets start loading once it has finished coming
/// in (it covers the screen); it goes when the next page replaces it.
/// </summary>
public class LoadingScreen : CPanel
{
	public const string PageName = "Loading";
	public const string OnLoadingScreenFinished = "LoadingScreen.OnLoadingScreenFinished";

	public static LoadingScreen Instance;

	public bool IsCanStartAssetLoading { get { return !IsPlaying; } }

	public static void ShowLoadingScreen()
	{
		MonoService<UIAssistant>.Instance.ShowPage(PageName);
	}

	void Awake()
	{
		Instance = this;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		Messenger.Broadcast(OnLoadingScreenFinished);
	}
}
