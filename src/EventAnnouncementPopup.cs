/*
 * Drives an event announcement panel that switches between a standard and a three-star view and
 * fills every reward block with the same reward list. ShowEventAnnouncementPopup gives the page a
 * flag and a list, in the order ShowScreen reads them. The buttons then either move to the event
 * map or step back a page. The remaining static and level-count members hand their work to
 * LTEAnnouncementPopup.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;


public class EventAnnouncementPopup : CPanel, ICpanelParametric
{
    [Space(height: 10), Header("Event Announcement Popup Variables")]
    public Image EventPlaceholderRegularImage;
    public Image EventPlaceholderPerfectedImage;
    public GameObject VariantStandartView;
    public GameObject Variant3StarView;
    public GenericRewardUIBlock[] RewardBlocks;

    [SerializeField] private bool _isThreeStarVariant;

    private static bool _HaveBeenShown = false;

    public static void ShowEventAnnouncementPopup(bool isThreeStarView, List<RewardData> Reward)
    {
        MonoService<UIAssistant>.Instance.ShowPage("EventAnnouncementPopup", isThreeStarView, Reward);
    }

    /// <summary>
    /// Expects input[0] as a bool and input[1] as a List&lt;RewardData&gt;. With fewer than two
    /// items, nothing changes except the shown flag. An argument of the wrong type throws at its
    /// cast and is logged, and the steps after that cast are not done.
    /// </summary>
    public void ShowScreen(params object[] input)
    {
        _HaveBeenShown = true;
        try
        {
            if (input.Length >= 2)
            {
                _isThreeStarVariant = (bool) input[0];
                VariantStandartView.SetActive(!_isThreeStarVariant);
                Variant3StarView.SetActive(_isThreeStarVariant);
                List<RewardData> Reward = (List<RewardData>) input[1];
                // Each block gets the same list, so every block shows the same rewards.
                for (int i = 0; i < RewardBlocks.Length; i++)
                {
                    RewardBlocks[i].SetReward(Reward);
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }
    
    
    public void OnLetsGoButtonClicked()
    {
        // Without the event assistant, the panel goes back to the previous page instead of opening
        // the event map.
        if (MonoService<LimitedTimeEventAssistant>.Instance)
        {
            MonoService<LimitedTimeEventAssistant>.Instance.GoToTheEventMap(LimitedTimeEventAssistant.EventType.LTLE);
        }
        else
        {
            Debug.LogError("LimitedTimeEventAssistant is missing");
            MonoService<UIAssistant>.Instance.ShowPreviousPage();
        }
    }

    public void OnCloseButtonClicked()
    {
        MonoService<UIAssistant>.Instance.ShowPreviousPage();
    }

    public static void ShowActiveEventAnouncement(LimitedTimeEventAssistant.EventType EventType = LimitedTimeEventAssistant.EventType.LTLE)
    {
        LTEAnnouncementPopup.ShowActiveEventAnnouncement(EventType);
    }


    /// <summary>
    /// Fills the level count for the LTLE event type, with the three-star flag set to false.
    /// </summary>
    public void InjectLevelCount()
    {
        LTEAnnouncementPopup.InjectLevelCount(LimitedTimeEventAssistant.EventType.LTLE, false);
    }

    public void InjectLevelCountForFactoryChallenge()
    {
        LTEAnnouncementPopup.InjectLevelCount(LimitedTimeEventAssistant.EventType.FactoryChallenge, false);
    }
}
