/// <summary>
/// The page telling that a timed event is over: "LTEExpiredPopup" for the limited time level event,
/// "FactoryChallengeExpiredPopup" for the others.
/// </summary>
public class LTEExpiredPopup : CPanel
{
    public static void Show(LimitedTimeEventAssistant.EventType eventType)
    {
        MonoService<UIAssistant>.Instance.ShowPage(eventType == LimitedTimeEventAssistant.EventType.LTLE ? "LTEExpiredPopup" : "FactoryChallengeExpiredPopup");
    }
}
