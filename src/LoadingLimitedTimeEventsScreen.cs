/// <summary>
/// The loading page shown while the game moves to an event map ("LTELoadingLimitedTimeEvent");
/// scene loading may start once the page has finished coming in.
/// </summary>
public class LoadingLimitedTimeEventsScreen : CPanel
{
    public static LoadingLimitedTimeEventsScreen Instance;

    public bool CanStartAssetLoading
    {
        get { return isActiveAndEnabled && !IsPlaying; }
    }

    public static void Show()
    {
        MonoService<UIAssistant>.Instance.ShowPage("LTELoadingLimitedTimeEvent");
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        Instance = this;
    }
}
