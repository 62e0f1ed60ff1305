using System.Collections.Generic;

/// <summary>
/// The page previewing an event chest's rewards; the rewards go to the page as its context.
/// </summary>
public class LTEventRewardPreview : CPanel, ICpanelParametric
{
    public GenericRewardUIBlock Rewards;

    public static void Show(List<RewardData> rewards)
    {
        MonoService<UIAssistant>.Instance.ShowPage("LTEventRewardPreview", rewards);
    }

    public void ShowScreen(params object[] input)
    {
        Rewards.SetReward(input[0] as List<RewardData>);
    }
}
