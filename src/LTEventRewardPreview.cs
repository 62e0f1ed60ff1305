using System.Collections.Generic;

/// <summary>
/// The page previewing an event chest's rewards; the rewards go to the page as its context.
/// </summary>
public class LTEventRewardPreview : CPanel
{
    public static void Show(List<RewardData> rewards)
    {
        MonoService<UIAssistant>.Instance.ShowPage("LTEventRewardPreview", rewards);
    }
}
