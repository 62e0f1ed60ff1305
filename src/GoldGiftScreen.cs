/*
 * Drives the gold gift screen, where players pick friends and send or claim gold. What is visible
 * depends on FB.IsLoggedIn and is rebuilt on login, logout and enable. The All and ObviLia toggles
 * stay in sync with the checkmarks in GoldGiftsScrollList.GoldSendListElements in both directions:
 * header changes push down, checkmark changes pull up. Input is gated by a shared static timeout
 * and the gold gift meter's blocked flag. Closing returns to the map when RequestSource is LAUNCH
 * and to the previous page otherwise; disabling sets the source to MAP.
 */
using System.Linq;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;

public class GoldGiftScreen : MonoBehaviour
{
    public static GoldGiftScreen Instance;

    [Header("Buttons")]
    public Button ConnectToFacebookButton;
    public Button ClaimAndSendAllButton;
    public Button SendAllButton;

    [Header("Toggles")]
    public Toggle AllFriendsToggle;
    public Toggle ObviLiaFriendsToggle;

    [Header("Other")]
    public GoldGiftsScrollList FriendsScrollList;

    public GameObject[] EnableOnlyOnFBLoggin;
    public GameObject[] DisableOnlyOnFBLoggin;

    public SendGiftToast SendToast;
    public GameObject ClaimFeedbackText;

    /// <summary>
    /// Set in Awake to this instance's ClaimFeedbackText, giving static access to it.
    /// </summary>
    public static GameObject ClaimFeedbackTextStatic;

    public static FacebookRequestSentEvent.ERequestSource RequestSource = FacebookRequestSentEvent.ERequestSource.LAUNCH;
    public static float InputTimeout;

    /// <summary>
    /// Input is allowed once real time passes InputTimeout and the meter, if present, is not
    /// blocked; with InputTimeout 12.0, input is rejected until real time exceeds 12.0.
    /// </summary>
    public static bool isAllowInput
    {
        get
        {
            return InputTimeout < Time.realtimeSinceStartup && !(GoldGiftMeter.Instance != null && GoldGiftMeter.Instance.isBlocked);
        }
    }

    private void Awake()
    {
        Instance = this;
        ClaimFeedbackTextStatic = ClaimFeedbackText;
    }

    private void OnEnable()
    {
        SharedCore.Messenger.AddListener("FacebookAssistant.OnFacebookLoginSuccess", UpdateViewForFacebookVariance);
        SharedCore.Messenger.AddListener("FacebookAssistant.OnFbLogout", UpdateViewForFacebookVariance);
        // Both the per-element toggle event and scroll list content updates recompute the header
        // toggles.
        SharedCore.Messenger.AddListener("GoldSendListElement.OnToogleChanged", OnFriendToogleChanged);
        SharedCore.Messenger.AddListener(GoldGiftsScrollList.OnContentUpdate, OnFriendToogleChanged);
        SharedCore.Messenger.AddListener(GoldGiftsScrollList.OnContentUpdate, UpdateSendButton);
        SharedCore.Messenger.AddListener<int, string>("SendGiftToastEvent", ShowSendToast);

        // Every friend is selected each time the screen is enabled, before the view is refreshed.
        SelectAllFriends();

        SendToast.gameObject.SetActive(false);
        UpdateViewForFacebookVariance();
    }

    private void OnDisable()
    {
        // Later openings count as coming from the map unless RequestSource is set to LAUNCH again.
        RequestSource = FacebookRequestSentEvent.ERequestSource.MAP;
        SharedCore.Messenger.RemoveListener("FacebookAssistant.OnFacebookLoginSuccess", UpdateViewForFacebookVariance);
        SharedCore.Messenger.RemoveListener("FacebookAssistant.OnFbLogout", UpdateViewForFacebookVariance);
        SharedCore.Messenger.RemoveListener("GoldSendListElement.OnToogleChanged", OnFriendToogleChanged);
        SharedCore.Messenger.RemoveListener(GoldGiftsScrollList.OnContentUpdate, OnFriendToogleChanged);
        SharedCore.Messenger.RemoveListener(GoldGiftsScrollList.OnContentUpdate, UpdateSendButton);
        SharedCore.Messenger.RemoveListener<int, string>("SendGiftToastEvent", ShowSendToast);
    }

    public void CloseScreen()
    {
        if (isAllowInput)
        {
            if (RequestSource == FacebookRequestSentEvent.ERequestSource.LAUNCH)
            {
                MonoService<UIAssistant>.Instance.HidePage("SendReceiveGoldPopup", false);
                MonoService<UIAssistant>.Instance.ShowMap(false);
            }
            else
            {
                MonoService<UIAssistant>.Instance.ShowPreviousPage();
            }
        }
    }

    /// <summary>
    /// Changes buttons visability based on game having fb connectivity.
    /// Changes button visibility on wheter friends have been chosen.
    /// </summary>
    public void UpdateViewForFacebookVariance()
    {
        foreach (GameObject enableButton in EnableOnlyOnFBLoggin)
        {
            enableButton.SetActive(FB.IsLoggedIn);
        }

        foreach (GameObject disableButton in DisableOnlyOnFBLoggin)
        {
            disableButton.SetActive(!FB.IsLoggedIn);
        }

        UpdateSendButton();
        OnFriendToogleChanged();
    }

    #region PublicFunctions

    /// <summary>
    /// Copies the All toggle to every checkmark; ObviLia turns on only when All is turned on and at
    /// least one game friend exists.
    /// </summary>
    public void OnAllFriendsToggled()
    {
        var state = AllFriendsToggle.isOn;

        foreach (var element in GoldGiftsScrollList.GoldSendListElements)
        {
            element.SelectedCheckmark.isOn = state;
        }

        var tbFriends = GoldGiftsScrollList.GoldSendListElements.Where(item => item.IsGameFriend);

        ObviLiaFriendsToggle.isOn = tbFriends.Any() && state;
    }

    /// <summary>
    /// Changes only the game friends' checkmarks; other friends keep their state.
    /// </summary>
    public void OnObviLiaFriendsToggled()
    {
        var state = ObviLiaFriendsToggle.isOn;

        foreach (var element in GoldGiftsScrollList.GoldSendListElements)
        {
            if (element.IsGameFriend)
            {
                element.SelectedCheckmark.isOn = state;
            }
        }
    }

    public void SelectAllFriends()
    {
        // Only unchecked elements are turned on, after which the header toggles are recomputed.
        var unselected = GoldGiftsScrollList.GoldSendListElements.Where(f => !f.SelectedCheckmark.isOn);

        foreach (var element in unselected)
        {
            if (!element.SelectedCheckmark.isOn)
            {
                element.SelectedCheckmark.isOn = true;
            }
        }

        OnFriendToogleChanged();
    }

    public void OnFriendToogleChanged()
    {
        // All is on only for a non-empty list with every checkmark on. When All is on, ObviLia
        // mirrors whether any game friend exists; otherwise it needs at least one game friend with
        // all of them checked. E.g. 1 checked game friend plus 1 unchecked other friend gives All
        // off and ObviLia on.
        AllFriendsToggle.isOn = GoldGiftsScrollList.GoldSendListElements.Any() && GoldGiftsScrollList.GoldSendListElements.All(item => item.SelectedCheckmark.isOn);
        var tbFriends = GoldGiftsScrollList.GoldSendListElements.Where(item => item.IsGameFriend);

        if (AllFriendsToggle.isOn)
        {
            ObviLiaFriendsToggle.isOn = tbFriends.Any();
        }
        else
        {
            ObviLiaFriendsToggle.isOn = tbFriends.Any() && tbFriends.All(item => item.SelectedCheckmark.isOn);
        }
    }

    public void UpdateSendButton()
    {
        // When logged in, Claim and Send replaces Send All while gold requests are pending, and
        // Send All also needs at least one friend; when logged out, only the connect button shows.
        if (FB.IsLoggedIn)
        {
            var displayClaimAndSend = MonoService<GoldGiftAssistant>.Instance.CurrentGoldRequests.Any();
            var frsAny = GoldGiftsScrollList.GoldSendListElements.Any();
            ClaimAndSendAllButton.gameObject.SetActive(displayClaimAndSend);
            SendAllButton.gameObject.SetActive(!displayClaimAndSend && frsAny);
            ConnectToFacebookButton.gameObject.SetActive(false);
        }
        else
        {
            ClaimAndSendAllButton.gameObject.SetActive(false);
            SendAllButton.gameObject.SetActive(false);
            ConnectToFacebookButton.gameObject.SetActive(true);
        }
    }

    public void OnSendAllButtonClick()
    {
        if (isAllowInput)
        {
            // The All toggle's state is sent along with the event.
            SharedCore.Messenger.Broadcast("GoldGiftAssistant.SendAllClaimAllEvent", AllFriendsToggle.isOn);
        }
    }

    private void ShowSendToast(int numSent, string singleFriendName = "")
    {
        SendToast.Show(numSent, singleFriendName);
    }

    #endregion
}
