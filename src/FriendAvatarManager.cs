/*
 * Places friend portraits on map level nodes and shows only those of the region the camera is on.
 * Camera transitions, Facebook login and the public vaults arriving all call RegionChanged, which
 * builds avatars for every region once via Init and then toggles which region is active. Each
 * friend's entry in MainPathLeaderboard picks the node, and up to three friends share one prefab.
 * Logout or ReInitialize destroys the avatars and clears setupOK, so the next RegionChanged builds
 * them again.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using Facebook.Unity;
using SharedCore;


public class FriendAvatarManager : MonoBehaviour
{
	/// <summary>
	/// Set in Awake, so the last manager to wake is the one reachable here.
	/// </summary>
	public static FriendAvatarManager Instance = null;

    public int firstRegionIdInPack = 0;

    public MainRegionsAssistant Markers;
    public GameObject[] avatarPrefabs3;
    public Sprite testSprite;

    public FriendAvatarMapEditor[] AvatarRegions;

    /// <summary>
    /// Root object of every spawned avatar, so DeleteAllFriendAvatars can destroy them.
    /// </summary>
    public List<GameObject> allAvatars = new List<GameObject>();

    /// <summary>
    /// True once Init has built the avatars; while false, RegionChanged keeps calling Init.
    /// </summary>
    bool setupOK;

    int FirstRegionLevel;

    /// <summary>
    /// Index into AvatarRegions from the map camera, or -1 when there is no camera.
    /// </summary>
    int regionId;

    public static bool DebugAvatars = false;

    public static int LevelsOnRegion
    {
        get
        {
            return RegionsAssistant.LevelsPerRegion;
        }
    }

    void Awake()
    {
        Instance = this;
    }

    public static bool DataReady
    {
        get
        {
            // DebugAvatars skips the wait for Facebook friends and public vault data.
            return DebugAvatars || (
                MonoService<FacebookAssistant>.Instance.IsAppFriendsReady &&
                MonoService<LeaderboardAssistant>.Instance.IsOnPublicVaultsReady);
        }
    }

    void Start()
    {

    }

    /// <summary>
    /// Region changes, Facebook login and the friends' data coming in build or show avatars. Logout destroys them.
    /// </summary>
    void OnEnable()
    {
        Messenger.AddListener("FinishedMapCameraTransition", RegionChanged);
        Messenger.AddListener("FacebookAssistant.OnFacebookLoginSuccess", RegionChanged);
        // The friends' levels are known once their public vaults are in (the login success comes before).
        Messenger.AddListener(FacebookAssistant.OnPublicVaultsReady, RegionChanged);
        Messenger.AddListener("FacebookAssistant.OnFbLogout", DeleteAllFriendAvatars);

    }

    void OnDisable()
    {
        Messenger.RemoveListener("FinishedMapCameraTransition", RegionChanged);
        Messenger.RemoveListener("FacebookAssistant.OnFacebookLoginSuccess", RegionChanged);
        Messenger.RemoveListener(FacebookAssistant.OnPublicVaultsReady, RegionChanged);
        Messenger.RemoveListener("FacebookAssistant.OnFbLogout", DeleteAllFriendAvatars);
    }

    void Init()
    {
        if (setupOK)
        {
            return;
        }

        if (!DataReady)
        {
            Log.Warning("Can't init() FriendAvatars, data not ready, or not signed into FB");
            return;
        }

        if (Markers == null)
        {
            Log.Error("FriendAvatarManager variable Markers is null, see region pack, mapHide Object, setup variable please");
            return;
        }

        if (regionId < 0)
        {
            Log.Warning("Can't init() FriendAvatars, bad regionId -1");
            return;
        }
        
        int mapRegiInx = AvatarRegions[0].regionId;
        // Levels count from 1: with regionId 2 and 20 levels per region this gives 41.
        FirstRegionLevel = mapRegiInx * LevelsOnRegion + 1;

        // Clears earlier avatars so a rebuild doesn't duplicate them; this also sets setupOK false
        // until the end of Init.
        DeleteAllFriendAvatars();
        for (int i = 0; i < AvatarRegions.Length; i++)
        {
            bool on = true;
            // Avatars are built for every region at once; enableCurrentRegionIcons decides which
            // region is visible.
            CreateRegionFriendAvatars(i, on);
        }

        setupOK = true;
    }

    public void ReInitialize()
    {
        setupOK = false;

        DeleteAllFriendAvatars();

        Init();
    }

    void CreateRegionFriendAvatars(int region, bool objOn)
    {

		Dictionary<string, int> vaultLevels = MonoService<LeaderboardAssistant>.Instance.MainPathLeaderboard;
		if (!DebugAvatars && vaultLevels.Count == 0)
        {
            return;
        }

		int mapRegiInx = AvatarRegions[region].regionId;
        // Node i stands for level firstLevelInRegion + i, e.g. regionId 2 with 20 levels per
        // region puts node 0 on level 41 and node 3 on level 44.
        int firstLevelInRegion = mapRegiInx * LevelsOnRegion + 1;

        // each level has an Avatar
        if (!DebugAvatars)
        {
            if (!FB.IsLoggedIn || string.IsNullOrEmpty(MonoService<FacebookAssistant>.Instance.MyFacebookId))
            {
                return;
            }
        }

        for (int i = 0; i < AvatarRegions[region].AvatarNodes.Length; i++)
        {
            Transform tr = AvatarRegions[region].AvatarNodes[i];
            List<KeyValuePair<string, int>> friendsOnLevel = new List<KeyValuePair<string, int>>();
            int level = firstLevelInRegion + i;

            foreach (var item in vaultLevels)
            {
                // An entry whose value is 43 lands on the node for level 44; the player's own id
                // is left out.
                if (item.Value + 1 == level &&
                    item.Key != MonoService<FacebookAssistant>.Instance.MyFacebookId)
                {
                    friendsOnLevel.Add(item);
                }
            }

            if (friendsOnLevel.Count > 0)
            {
                // The count also picks the prefab: 1, 2 or 3 friends use avatarPrefabs3[0], [1] or
                // [2], so that array needs three entries.
                int avatarsOnThisNode = Mathf.Min(3, friendsOnLevel.Count); //not usre how many fit, 3 tested/max
                if (avatarsOnThisNode > 1)
                {
                    //randomize
                    for (int rnd = avatarsOnThisNode - 1; rnd > 0; rnd--)
                    {
                        // Moves a randomly picked entry to the end of the list, count − 1 times;
                        // the first avatarsOnThisNode entries then get portraits.
                        int otherNo = UnityEngine.Random.Range(0, friendsOnLevel.Count - 1);
                        KeyValuePair<string, int> tmpItem = friendsOnLevel[otherNo];
                        friendsOnLevel.RemoveAt(otherNo);
                        friendsOnLevel.Add(tmpItem);
                    }
                }

                GameObject prefab = avatarPrefabs3[avatarsOnThisNode - 1];
                GameObject MeshFourPort = (GameObject)Instantiate(prefab, tr.position, Quaternion.identity);
                if (MeshFourPort != null)
                {
                    MeshFourPort.transform.parent = tr;
                    // The node's region may be hidden (zoomed out) while its avatars are built.
                    FriendAvatar avatar = MeshFourPort.GetComponentInChildren<FriendAvatar>(true);

                    allAvatars.Add(MeshFourPort);
                    // Portrait p shows friend p; a prefab with fewer portrait slots than friends
                    // logs an error for each missing one.
                    for (int p = 0; p < avatarsOnThisNode; p++)
                    {
                        if (p < avatar.portraits.Length && avatar.portraits[p] != null)
                        {
                            MonoService<FacebookAssistant>.Instance.SetProfilePicture(friendsOnLevel[p].Key, avatar.portraits[p], null);
                        }
                        else
                        {
                            Log.Error("bad Avatar portrait index, or missing ref");
                        }
                    }
                }
            }
            else if(DebugAvatars)
            {
                // In debug mode, nodes with no friends get the three-portrait prefab with no
                // pictures set.
                GameObject debugPrefab = avatarPrefabs3[2];
                GameObject debugPortrait = (GameObject)Instantiate(debugPrefab, tr.position, Quaternion.identity);
                if (debugPortrait != null)
                {
                    allAvatars.Add(debugPortrait);
                    debugPortrait.transform.parent = tr;
                }
            }
        }
    }

    void enableCurrentRegionIcons(bool disableAll = false)
    {
        // At most one region stays active: with regionId 1 only AvatarRegions[1] is shown, and
        // with -1 or disableAll every region is hidden.
        for (int mpregion = 0; mpregion < AvatarRegions.Length; mpregion++)
        {
            if (mpregion == regionId && !disableAll)
            {
                AvatarRegions[mpregion].gameObject.SetActive(true);
            }
            else
            {
                AvatarRegions[mpregion].gameObject.SetActive(false);
            }
        }
    }

    public void RegionChanged()
    {
        if (!DebugAvatars && !FB.IsLoggedIn)
        {
            return;
        }

        regionId = MapAssistant.Camera != null ? MapAssistant.Camera.CurrentRegionIndex : -1;
        bool disableAll = false;

        // At zoom 0 or below, all regions are hidden.
        if (MapAssistant.Camera != null && MapAssistant.Camera.curZoom <= 0)
        {
            disableAll = true;
        }

        if (setupOK)
        {
            enableCurrentRegionIcons(disableAll);
        }

        else
        {
            // Init can bail out when data isn't ready; setupOK then stays false and the next event
            // tries again.
            Init();

            enableCurrentRegionIcons(disableAll);
        }
    }

    public void cameraZoomed(int zoomLevel)
    {
        // Same visibility rule as RegionChanged: a zoom above 0 shows the current region, anything
        // else hides all.
        if (zoomLevel > 0)
        {
            enableCurrentRegionIcons(false);
        }
        else
        {
            enableCurrentRegionIcons(true);
        }
    }

    public void DeleteAllFriendAvatars()
    {
        setupOK = false;

        for (int i = 0; i < allAvatars.Count; i++)
        {
            // Unity's Destroy takes effect at the end of the frame, but the list is cleared now,
            // so the objects are no longer tracked.
            Destroy(allAvatars[i]);
        }
        allAvatars.Clear();
    }

}
