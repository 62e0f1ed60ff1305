/*
 * Shows a searchable list of Facebook friends with a toggle for each and sends either app invites
 * or, when AskForGoldMenu is set, gold requests to the selected ones. OnEnable waits until
 * FacebookAssistant reports invitable friends ready, with Update polling when it is not, and then
 * doFBSetup builds the list with populateFriends and selects everyone. Typing in SearchFilter
 * starts a short timer that Update counts down before rebuilding the list with the filter. The
 * toggle handlers share ignoreTogglesCount, which blocks re-entry while code flips toggles itself.
 * Listeners added in OnEnable are removed in OnDisable, which also destroys the spawned items.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using Facebook.Unity;
using System.Linq;
using I2.Loc;
using SharedCore;

public class InviteFriends : MonoBehaviour
{
    /// <summary>
    /// Guard against toggle handlers reacting to changes made by this class. Handlers return while
    /// it is above zero, and they set it to 2 after acting. Update lowers it by one per frame, but
    /// only when the spinner is not active, so handlers respond again about two frames later.
    /// </summary>
    [HideInInspector]
    public int ignoreTogglesCount = 0;
    /// <summary>
    /// When false, the spinner stays hidden during the wait for friend data, but the wait and
    /// polling still happen.
    /// </summary>
    public bool spinnerShowEnabled = false;
    /// <summary>
    /// When false, OnEnable starts the list setup without waiting for FacebookAssistant to report
    /// invitable friends ready.
    /// </summary>
    public bool spinnerWaitEnabled = true;

    /// <summary>
    /// Set in both Awake and OnEnable, so it points to the most recently enabled instance.
    /// </summary>
    static public InviteFriends Instance = null;
    /// <summary>
    /// Switches the popup into ask-for-gold mode, which adds in-game friends to the list, shows the
    /// TB friends toggle, and sends gold requests instead of invites.
    /// </summary>
    public bool AskForGoldMenu = false;

    // UI Objects
    #region Buttons
    [Header("Buttons")]
    public Button   SendInvitationsButton;
    #endregion
    #region Toggles
    [Header("Toggles")]
    public Toggle   AllFriendsToggle;
    public Toggle   TBFriendsToggle;
    /// <summary>
    /// Objects shown only while logged in to Facebook. UpdateViewForFacebookVariance toggles them.
    /// </summary>
    public GameObject[] EnableOnlyOnFBLoggin;
    public GameObject[] DisableOnlyOnFBLoggin;
    #endregion
    /// <summary>
    /// Parent of the spawned FriendListItem objects. clearListBox skips this transform itself,
    /// because GetComponentsInChildren also returns it.
    /// </summary>
    public Transform  scrollListContainter;
    public GameObject friendPrefab;
    public GameObject spinner;
    public TMP_InputField  SearchFilter;

    // other stuff
    #region Other
    [Header("Other")]
    public string thisPageName = "InviteFriendsPopup";
    public string InviteLocalizationKey = "FB_InviteRequest";

    /// <summary>
    /// Delay in seconds passed to Invoke before doFBSetup runs.
    /// </summary>
    float       spawnWait           = 0.5f; // We will wait half a sec after fb to spawn friendlist to avoid all spawning at the same
    
    #endregion Other

    // runtime state
    public List<FriendListItem> myFriends = new List<FriendListItem>();
    /// <summary>
    /// Current search text. OnEditedSearchString compares it with oldFilterString to detect the
    /// moments when filtering starts and stops.
    /// </summary>
    string filterString = string.Empty;
    string oldFilterString = string.Empty;
    /// <summary>
    /// Debounce countdown. OnEditedSearchString sets it to 0.4. For example, with keystrokes 0.1 s
    /// apart, the timer keeps restarting, and the rebuild happens 0.4 s after the last one. The
    /// toggle handlers set it to 0 to cancel a pending rebuild.
    /// </summary>
    float filterTimer       = 0.0f; // max timer before running filter
    bool spinnerActive      = false;
    /// <summary>
    /// True while search text is non-empty. It keeps OnInviteFriendsButton from using the full
    /// friend lists even if the all toggle is on.
    /// </summary>
    bool filtering = false; //when we are filtering, certain things need to happen like hiding toggles

    /// <summary>
    /// Static, so other code can set it before the popup opens. CloseScreen uses it to choose where
    /// to return, and OnDisable resets it to MAP.
    /// </summary>
    public static FacebookRequestSentEvent.ERequestSource RequestSource = FacebookRequestSentEvent.ERequestSource.LAUNCH;

    void Awake()
    {
        Instance = this;
    }

    public static bool CanShow
    {
        get { return MonoService<FacebookAssistant>.Instance.IsInvitableFriendsReady; }
    }

    /// <summary>
    /// While spinnerActive, only the readiness poll runs. The toggle counter and the filter timer
    /// stay frozen until the friend data arrives.
    /// </summary>
    void Update()
    {
        if (spinnerActive)
        {
            if (MonoService<FacebookAssistant>.Instance.IsInvitableFriendsReady)
            {
                spinnerActive = false;
                if (spinner != null)
                    spinner.SetActive(false);
                Invoke("doFBSetup", spawnWait);
            }
        }
        else
        {
            if (ignoreTogglesCount > 0)
                ignoreTogglesCount--;

            // update Timer
            if (filterTimer > 0.0f)
            {
                filterTimer -= Time.deltaTime;
                if (filterTimer <= 0.0f)
                {
                    if (filterString != null)
                    {
                        // For any non-null filter this check passes, so an empty filter also
                        // rebuilds the list and restores the unfiltered list.
                        if(filterString == string.Empty || filterString.Length > 0)
                            populateFriends(filterString, true);
                    }
                }
            }
        }
    }

    #region Menu Show/Hide

    // called when menu is loaded
    void OnEnable()
    {
        Instance = this;
        // A fresh list here; OnDisable already destroyed the previous list's objects.
        myFriends = new List<FriendListItem>();

        if (AskForGoldMenu)
        {
            // Tells the gold claim popup that requests come from this menu.
            ClaimGoldPopup.RequestSource = FacebookRequestSentEvent.ERequestSource.ASKGOLD;
        }

        filterTimer = 0.0f;
        oldFilterString = filterString = string.Empty;
        ResetToggles();

        // These listeners must stay paired with the RemoveListener calls in OnDisable, or a
        // disabled popup would keep receiving login events.
        Messenger.AddListener("FacebookAssistant.OnFacebookLoginSuccess", UpdateViewForFacebookVariance);
        Messenger.AddListener("FacebookAssistant.OnFbLogout", UpdateViewForFacebookVariance);

        if (MonoService<FacebookAssistant>.Instance.IsInvitableFriendsReady || spinnerWaitEnabled==false)
        {
            if (spinner != null)
                spinner.SetActive(false);

            Invoke("doFBSetup", spawnWait);
        }
        else
        {
            spinnerActive = true;
            if (spinner != null)
                spinner.SetActive(spinnerShowEnabled);
        }
        UpdateInviteButton();
    }

    /// <summary>
    /// Runs through Invoke by name, so renaming it breaks both Invoke calls. It resets the counter
    /// that populateFriends raised so that SelectAllFriends is not ignored. SelectAllFriends then
    /// turns on every listed friend.
    /// </summary>
    void doFBSetup()
    {
        populateFriends();
        ignoreTogglesCount = 0;

        SelectAllFriends();

        UpdateViewForFacebookVariance();
    }

    // called when menu is hidden or changed
    void OnDisable()
    {
        // Clears all three filter strings together, so the next OnEditedSearchString sees no
        // leftover filtering state.
        SearchFilter.text = oldFilterString = filterString = string.Empty;
        filterTimer = 0.0f;
        RequestSource = FacebookRequestSentEvent.ERequestSource.MAP;

        Messenger.RemoveListener("FacebookAssistant.OnFacebookLoginSuccess", UpdateViewForFacebookVariance);
        Messenger.RemoveListener("FacebookAssistant.OnFbLogout", UpdateViewForFacebookVariance);

        clearListBox(true);
    }

    /// <summary>
    /// When kill is true, it destroys every descendant of the container; otherwise it only
    /// deactivates them.
    /// </summary>
    void clearListBox(bool kill = false)
    {
        Transform[] childTransforms = scrollListContainter.GetComponentsInChildren<Transform>();
        for (int i = 0; i < childTransforms.Length; ++i)
        {
            // if it's not myself
            if (childTransforms[i] != scrollListContainter)
            {
                if (kill == true)
                    Destroy(childTransforms[i].gameObject);
                else
                    childTransforms[i].gameObject.SetActive(false);
            }
        }
    }
    #endregion Menu Show/Hide

    #region helpers
    /// <summary>
    /// True only if the friend with this key is in the current list and toggled on.
    /// </summary>
    bool existingSelectedFriend(string fbID)
    {
        return myFriends.Any(friendElement => friendElement.toggle.isOn == true && friendElement.fbKey == fbID);

    }
    FriendListItem findFriend(string fbID)
    {
        return myFriends.FirstOrDefault(friendElement => friendElement.fbKey == fbID);
    }

    /// <summary>
    /// Changes the list in place, walking backwards so RemoveAt does not shift entries not yet
    /// visited. Entries with an empty key are always dropped. The name match ignores case; for
    /// example, filter "an" keeps "Anna" and "Dan". When reFiltering, a friend that does not match
    /// is kept if it is currently selected, so filtering never silently drops a selection.
    /// </summary>
    void FilterByName(List<KeyValuePair<string, FacebookAssistant.FacebookFriendData>> friends, string filter, bool reFiltering)
    {
        filter = filter.ToLower();

        for (int i = friends.Count - 1; i >= 0; i--)
        {
            if (string.IsNullOrEmpty(friends[i].Key))
            {
                friends.RemoveAt(i);
                continue;
            }
            FacebookAssistant.FacebookFriendData data = friends[i].Value;
            if (false == (data.name.ToLower()).Contains(filter))
            {
                if (reFiltering)
                {
                    //we cant filter the ones already selected or we will unselect them
                    if (false == existingSelectedFriend(friends[i].Key))
                    {
                        friends.RemoveAt(i);
                    }
                }
                else
                {
                    friends.RemoveAt(i);
                    continue;
                }
            }
        }
    }

    public class TempFriendData
    {
        public bool     toggleOn = false;
        public string   fbKey = "unknown";
        public string   userName = "noName";
        public bool    TBfriend = false;
    }

    /// <summary>
    /// Turns raw friend entries into TempFriendData. A friend already in the current list keeps its
    /// toggle state, and a new one takes the state of AllFriendsToggle. It reads myFriends, so it
    /// must run before the old list is destroyed.
    /// </summary>
    void AddToTempList(List<KeyValuePair<string, FacebookAssistant.FacebookFriendData>> friends, List<TempFriendData> tempFriends, bool reFiltering, bool TBpal)
    {
        for (int i = 0; i < friends.Count; ++i)
        {
            //create friend
            KeyValuePair<string, FacebookAssistant.FacebookFriendData> fr = friends[i];

            TempFriendData tfr = new TempFriendData(); // friend to add to list of friends
            FacebookAssistant.FacebookFriendData fbf = fr.Value;
            tfr.userName        = fbf.name;
            tfr.fbKey           = fr.Key;
            tfr.TBfriend        = TBpal;
            ignoreTogglesCount = 2;

            if (reFiltering) // some friends might already exist and be toggled ON
            {
                FriendListItem itm = findFriend(tfr.fbKey);
                if (itm == null)
                    tfr.toggleOn = AllFriendsToggle.isOn;
                else
                    tfr.toggleOn = itm.toggle.isOn;
            }
            else
            {
                tfr.toggleOn = AllFriendsToggle.isOn;
            }

            //add to tempFriendsList
            tempFriends.Add(tfr);
        }//for, others
    }

    /// <summary>
    /// Rebuilds the list from FacebookAssistant data. It copies, filters, orders, caps at
    /// sanityMax, and spawns new items, then destroys the old ones. The old items are destroyed
    /// last because AddToTempList reads their toggle states.
    /// </summary>
    void populateFriends(string filter = "", bool reFiltering=false)
    {
        ignoreTogglesCount = 2;
        int sanityMax = 50; // good enough

        List<FriendListItem> spawnedFriends = new List<FriendListItem>(); //used for add Listeners
        // Create Temp FRiend List
        List<TempFriendData> tempFriends = new List<TempFriendData>(); // basic data to later create stuff

        filter = filter.ToLower();

        // ToList gives local copies, so FilterByName removes entries without changing
        // FacebookAssistant's collections.
        List<KeyValuePair<string, FacebookAssistant.FacebookFriendData>> filterableFriends = MonoService<FacebookAssistant>.Instance.FB_InvitableFriends.ToList();
        List<KeyValuePair<string, FacebookAssistant.FacebookFriendData>> filterableGameFriends = MonoService<FacebookAssistant>.Instance.FB_IngameFriends.ToList();

        // FILTER
        if (!string.IsNullOrEmpty(filter))
        {
            if (filter.Length > 0)
            {
                ignoreTogglesCount = 2;

                if (AskForGoldMenu)
                {
                    FilterByName(filterableGameFriends, filter, reFiltering);
                }
                FilterByName(filterableFriends, filter, reFiltering);
            }
        }// string empty

        AddToTempList(filterableFriends, tempFriends, reFiltering, false);

        if (AskForGoldMenu)
        {
            AddToTempList(filterableGameFriends, tempFriends, reFiltering, true);
        }

        // unselected in-game friends are moved to the top first
        for (int i = 1; i < tempFriends.Count; ++i) // no need to check item 0, has to be at top
        {
            if (tempFriends[i].TBfriend)
            {
                if (!tempFriends[i].toggleOn)
                {
                    TempFriendData tmp = tempFriends[i];
                    tempFriends.RemoveAt(i);
                    tempFriends.Insert(0, tmp);
                }
            }
        }
        //the selected ones go above the unselected
        for (int i = 1; i < tempFriends.Count; ++i) // no need to check item 0, has to be at top
        {
            if (!tempFriends[i].TBfriend)
            {
                if (tempFriends[i].toggleOn)
                {
                    TempFriendData tmp = tempFriends[i];
                    tempFriends.RemoveAt(i);
                    tempFriends.Insert(0, tmp);
                }
            }
        }


        //the selected ones go above the unselected
        for (int i = 1; i < tempFriends.Count; ++i) // no need to check item 0, has to be at top
        {
            if (tempFriends[i].TBfriend)
            {
                if (tempFriends[i].toggleOn)
                {
                    TempFriendData tmp = tempFriends[i];
                    tempFriends.RemoveAt(i);
                    tempFriends.Insert(0, tmp);
                }
            }
        }

        // Removes everything beyond sanityMax by deleting index max repeatedly. For example, with
        // 70 entries, max is 50 and numToRemove is 20, so index 50 is removed twenty times,
        // leaving 50 entries.
        int max = Mathf.Min(tempFriends.Count, sanityMax);
        int numToRemove = tempFriends.Count - max;
        if (numToRemove > 0)
        {
            for (int i = 0; i < numToRemove; ++i)
            {
                tempFriends.RemoveAt(max);
            }
        }

        //copy temp friends to recyclelist
        max = Mathf.Min(tempFriends.Count, sanityMax);
        for (int i = 0; i < max; ++i)
        {
            GameObject newLI = Instantiate<GameObject>(friendPrefab);
            if (newLI != null)
            {
                FriendListItem friend = newLI.GetComponent<FriendListItem>();
                friend.fbKey = tempFriends[i].fbKey;
                friend.nameField.text = tempFriends[i].userName;
                friend.toggle.isOn = tempFriends[i].toggleOn;
                friend.TBfriend = tempFriends[i].TBfriend;

                friend.SetTBfriend(friend.TBfriend);
                // Loads the portrait into the item's image through FacebookAssistant.
                MonoService<FacebookAssistant>.Instance.SetProfilePicture(friend.fbKey, friend.portraitImage, null);

                // Resets scale and rotation after parenting, so the item is not distorted by the
                // container's transform.
                newLI.transform.SetParent(scrollListContainter);
                newLI.transform.localScale = Vector3.one;
                newLI.transform.localRotation = Quaternion.identity;
                spawnedFriends.Add(friend);
            }
        }
        tempFriends = null;

        //kill previous list
        for (int i = myFriends.Count - 1; i >= 0; --i)
        {
            if (myFriends[i] != null && myFriends[i].gameObject != null)
                Destroy(myFriends[i].gameObject);
        }
        myFriends = spawnedFriends;

        UpdateInviteButton();
    }

    /// <summary>
    /// Moves in-game friends up. With siblingSort true, only the order of objects in the hierarchy
    /// changes; with false, the list itself is reordered. The same applies to
    /// PrioritizeSelectedToTop for selected friends.
    /// </summary>
    void PrioritizeTBfriendsToTop(List<FriendListItem> frnds, bool siblingSort)
    {
        for (int i = 0; i < frnds.Count; ++i)
        {
            if (frnds[i].TBfriend)//friend is in TB
            {
                if (siblingSort)
                {
                    frnds[i].gameObject.transform.SetAsFirstSibling(); //no troubles for listeners here
                }
                else
                {
                    FriendListItem tmp = frnds[i];
                    frnds.RemoveAt(i);
                    frnds.Insert(0, tmp);
                }
            }
        }
    }

    void PrioritizeSelectedToTop(List<FriendListItem> frnd, bool siblingSort)
    {
        for (int i = 0; i < frnd.Count; ++i)
        {
            if (frnd[i].toggle.isOn)
            {
                if (siblingSort)
                {
                    frnd[i].gameObject.transform.SetAsFirstSibling(); //no troubles for listeners here
                }
                else
                {
                    FriendListItem tmp = frnd[i];
                    frnd.RemoveAt(i);
                    frnd.Insert(0, tmp);
                }
            }
        }
    }

    #endregion helpers

    #region UI methods
    // close screen when back button pressed
    public void CloseScreen()
    {
        // Makes the select-all toggle containers visible again, in case a search hid them.
        ResetToggles();

        // Opened from launch: hide the popup and show the map. Otherwise, return to the previous
        // page.
        if(RequestSource == FacebookRequestSentEvent.ERequestSource.LAUNCH)
        {
            MonoService<UIAssistant>.Instance.HidePage(thisPageName, false, false);
            MonoService<UIAssistant>.Instance.ShowMap(false);
        }
        else
        {
            MonoService<UIAssistant>.Instance.ShowPreviousPage();
        }
    }

    // onFacebookLogin/Logout
    public void UpdateViewForFacebookVariance()
    {
        //logged in fb or logged off
        foreach (GameObject t in EnableOnlyOnFBLoggin)
        {
            t.SetActive(FB.IsLoggedIn);
        }

        foreach (GameObject t in DisableOnlyOnFBLoggin)
        {
            t.SetActive(!FB.IsLoggedIn);
        }

        UpdateInviteButton();
        // Recomputes the state of the select-all toggles, since the login state may have changed
        // which controls are shown.
        OnOneFriendToggleChanged();
    }

    /// <summary>
    /// Applies the TB friends toggle to every in-game friend. It then sets AllFriendsToggle on only
    /// if every listed friend is now selected, and turns it off when the TB toggle goes off.
    /// </summary>
    public void OnTBfriendsToggled()
    {
        if (ignoreTogglesCount > 0)
        {
            return;
        }

        if (TBFriendsToggle == null)
            return;

        filterTimer = 0.0f;
        ignoreTogglesCount = 2;
        bool val = TBFriendsToggle.isOn;

        foreach (FriendListItem frind in myFriends)
        {
            if (frind.TBfriend)
                frind.toggle.isOn = val;
        }

        //if status is all FB friends toggled off, we should ensure that allFriends are also off
        if (!val)
        {
            AllFriendsToggle.isOn = false;
        }
        else //status all is on, check for allFriends
        {
            bool all = true;
            foreach (FriendListItem friend in myFriends)
            {
                if (!friend.toggle.isOn)
                {
                    all = false;
                    break;
                }
            }
            AllFriendsToggle.isOn = all;
        }

        UpdateInviteButton();
    }

    public void OnAllFriendsToggled()
    {
        if (ignoreTogglesCount > 0)
        {
            return;
        }

        filterTimer = 0.0f;
        ignoreTogglesCount = 2;

        bool val = AllFriendsToggle.isOn;
        // In gold mode the TB toggle follows the all toggle, since in-game friends are part of
        // "all".
        if(AskForGoldMenu && TBFriendsToggle!=null)
            TBFriendsToggle.isOn = val;

        foreach (FriendListItem frind in myFriends)
        {
            frind.toggle.isOn = val;
        }

        // While a search is active the selection still reaches the visible items, but both
        // select-all toggles are switched back off. This keeps OnInviteFriendsButton from treating
        // the choice as "everyone".
        if(filterString != string.Empty)
        {
            AllFriendsToggle.isOn = false;

            if(TBFriendsToggle != null)
                TBFriendsToggle.isOn = false;
        }

        UpdateInviteButton();
    }

    public void SelectAllFriends()
    {
        if (ignoreTogglesCount > 0)
        {
            return;
        }

        // The counter blocks handlers during the loop. It is set back to 0 at once so that the
        // OnOneFriendToggleChanged call below runs and updates the select-all toggles.
        ignoreTogglesCount = 2;
        foreach (FriendListItem fr in myFriends.Where(f => !f.toggle.isOn))
        {
            if(!fr.toggle.isOn)
               fr.toggle.isOn = true;
        }

        ignoreTogglesCount = 0;
        OnOneFriendToggleChanged();
        UpdateInviteButton();
    }

    /// <summary>
    /// Called whenever one friend's toggle changes.
    /// </summary>
    public void OnOneFriendToggleChanged(FriendListItem fr = null)
    {
        if (ignoreTogglesCount > 0)
        {
            return;
        }

        filterTimer = 0.0f;

        ignoreTogglesCount = 2;

        //only deactivate toggle if there is no search key to filter
        if (filterString == string.Empty && filterTimer <= 0.0f)
        {
            // Any() is needed because All() is true on an empty list; without it, an empty list
            // would show the all toggle as on.
            AllFriendsToggle.isOn = myFriends.Any() && myFriends.All(item => item.toggle.isOn);
            if (AskForGoldMenu)
            {
                bool allPals = true;
                foreach (FriendListItem item in myFriends)
                {
                    if (item.TBfriend)
                    {
                        if (item.toggle.isOn == false)
                        {
                            allPals = false;
                            break;
                        }
                    }
                }
                TBFriendsToggle.isOn = allPals;
            }


        }
        UpdateInviteButton();
    }

    public void UpdateInviteButton()
    {
        // if i am logged in FB and have an arry of friends and one of the friends has an on toggle, show invite button
        if (FB.IsLoggedIn)
        {
            // The button appears only when logged in to Facebook and at least one listed friend is
            // selected.
            bool enable = myFriends.Any() && myFriends.Any(item => item.toggle.isOn);
            SendInvitationsButton.gameObject.SetActive(enable);
        }
        else
        {
            SendInvitationsButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Handles each edit of the search field.
    /// </summary>
    public void OnEditedSearchString()
    {
        filterString = SearchFilter.text; //update string

        // HIDE the select-all toggles while filtering, show them again when the filter is cleared
        if (oldFilterString == string.Empty && filterString != string.Empty)
        {
            // When a search starts, the all toggle is cleared. OnAllFriendsToggled then also
            // deselects the listed friends, unless the toggle counter blocks it.
            if(AllFriendsToggle.isOn)
            {
                AllFriendsToggle.isOn = false;
                if (!filtering)
                {
                    OnAllFriendsToggled();
                }
            }
            AllFriendsToggle.transform.parent.gameObject.SetActive(false);

            if(TBFriendsToggle != null && AskForGoldMenu)
            {
                TBFriendsToggle.transform.parent.gameObject.SetActive(false);
                TBFriendsToggle.isOn = false;
            }
            filtering = true;
        }
        else if(oldFilterString != string.Empty && filterString == string.Empty)
        {
            AllFriendsToggle.isOn = false;
            filtering = false;

            AllFriendsToggle.transform.parent.gameObject.SetActive(true);

            if(TBFriendsToggle != null && AskForGoldMenu)
            {
                TBFriendsToggle.transform.parent.gameObject.SetActive(true);
            }
        }

        // Arms the debounce timer that Update counts down before calling populateFriends with
        // reFiltering set.
        filterTimer = 0.4f;
        oldFilterString = filterString; // backup
    }

    /// <summary>
    /// Sends the request to the selected friends. When everyone is selected and no search is
    /// active, it uses FacebookAssistant's full lists, so friends beyond the 50 shown are included.
    /// It returns without doing anything if the list is empty.
    /// </summary>
    public void OnInviteFriendsButton()
    {
        string inviteMsg = I2.Loc.LocalizationManager.GetTermTranslation(InviteLocalizationKey);
        if (AskForGoldMenu)
        {
            string playerName = MonoService<FacebookAssistant>.Instance.Me.name;
            // In gold mode the localized text is used as a format string, with the player's name
            // as argument 0.
            inviteMsg = string.Format(inviteMsg, playerName);
        }

        int numReceived = 0;

        if (myFriends == null)
            return;

        if (myFriends.Count == 0)
            return;

        if (AskForGoldMenu)
        {

            List<string> toAsk;
            if (!filtering && AllFriendsToggle.isOn)
            {
                toAsk = MonoService<FacebookAssistant>.Instance.FB_AllFriends.Select(fr => fr.Key).ToList();
            }
            else
            {
                toAsk = myFriends.Where(item => item.toggle.isOn).Select(fr => fr.fbKey).ToList();
            }
            int count = toAsk.Count();

            if (count > 0)
            {
                string rKey = GoldGiftAssistant.FbRequestKeyAskGold;
                MonoService<GoldGiftAssistant>.Instance.RequestGoldGift(toAsk, inviteMsg, GoldAskedCallback, rKey);
            }
        }
        else
        {
            // when all friends are selected and we are not filtering, invite every invitable friend,
            // not only the ones shown in the list
            List<string> toInvite;
            if (!filtering && AllFriendsToggle.isOn)
            {
                toInvite = MonoService<FacebookAssistant>.Instance.GetAllInviteableFriends().Select(invitable => invitable.Key).ToList();
            }
            else
            {
                toInvite = myFriends.Where(item => item.toggle.isOn).Select(invitable => invitable.fbKey).ToList();
            }

            int count = toInvite.Count();

            if (count > 0)
            {
                // The callback counts the recipients that were reached. Only if there are any does
                // it log a FacebookRequestSentEvent and close the screen; otherwise the popup
                // stays open.
                StartCoroutine(MonoService<FacebookAssistant>.Instance.SendAppRequest(toInvite, inviteMsg, "ObviLia", null,
                (List<IAppRequestResult> results, List<string> recipientIds) =>
                {
                    numReceived = recipientIds.Count;
                    if (numReceived > 0)
                    {
                        MonoService<AnalyticsAssistant>.Instance.RegisterEventMonitor<FacebookRequestSentEvent>(new object[] { RequestSource, FacebookRequestSentEvent.ERequestType.INVITE, 0, numReceived });
                        OnCloseButton(); //close screen
                    }
                }));
            }
        }
    }

    /// <summary>
    /// Closes the popup if any gold request went out; otherwise shows this page again.
    /// </summary>
    public void GoldAskedCallback()
    {
        int count = MonoService<GoldGiftAssistant>.Instance.numGoldSent;
        if (count > 0)
        {
            OnCloseAskGold();
        }
        else
        {
            MonoService<UIAssistant>.Instance.ShowPage(thisPageName);
        }
    }

    /// <summary>
    /// Mirrors the invite path: logs the analytics event with the number of gold requests sent,
    /// then closes.
    /// </summary>
    public void GoldSentCallback()
    {
        int numReceived = MonoService<GoldGiftAssistant>.Instance.numGoldSent;
        if (numReceived > 0)
        {
            MonoService<AnalyticsAssistant>.Instance.RegisterEventMonitor<FacebookRequestSentEvent>(new object[] { RequestSource, FacebookRequestSentEvent.ERequestType.INVITE, 0, numReceived });
            OnCloseButton();
        }
    }

    public void OnRequestGoldButton()
    {
        OnInviteFriendsButton();
    }

    public void OnCloseAskGold()
    {
        ResetToggles();
        MonoService<UIAssistant>.Instance.HidePage(thisPageName, false, false);
    }

    public void OnCloseButton()
    {
        // hide ourselves
        CloseScreen();
    }

    void ResetToggles()
    {
        // The counter goes to 1 and back to 0 within this call, so any handler still running
        // afterwards is not blocked.
        ignoreTogglesCount = 1;                                 // ignore change from events
        if (AllFriendsToggle)
            AllFriendsToggle.transform.parent.gameObject.SetActive(true);
        if(TBFriendsToggle)
            TBFriendsToggle.transform.parent.gameObject.SetActive(true);
        ignoreTogglesCount = 0;
    }
    #endregion UI methods
}
