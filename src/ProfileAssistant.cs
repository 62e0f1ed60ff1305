using System;
using System.Collections;
using System.Collections.Generic;
using SharedCore;

/// <summary>
/// The player's profile as the game sees it. BackendService keeps it (loaded from profile.tg,
/// merged with the server copy); saving locally writes profile.tg, saving the profile also
/// sends it to the server vault.
/// </summary>
public class ProfileAssistant : MonoService<ProfileAssistant>
{
	// The two saves the save-conflict popup offers.
	const string DeviceSave = "device", CloudSave = "cloud";

	protected override void Awake()
	{
		base.Awake();
		Messenger.AddListener<PlayerProfile>(BackendService.OnPlayerProfileRetrieved, OnCloudProfile);
		Messenger.AddListener(BackendService.OnNoRemotePlayerProfileFound, OnNoCloudProfile);
		Messenger.AddListener<string>(SaveConflictPopup.SaveConflictResolutionEvent, OnSaveChosen);
		// BackendService merged another identity's progress in.
		Messenger.AddListener(ScreenNames.RestoreSavePopup.ToString(), RefreshMap);
	}

	void OnDestroy()
	{
		Messenger.RemoveListener<PlayerProfile>(BackendService.OnPlayerProfileRetrieved, OnCloudProfile);
		Messenger.RemoveListener(BackendService.OnNoRemotePlayerProfileFound, OnNoCloudProfile);
		Messenger.RemoveListener<string>(SaveConflictPopup.SaveConflictResolutionEvent, OnSaveChosen);
		Messenger.RemoveListener(ScreenNames.RestoreSavePopup.ToString(), RefreshMap);
	}

	/// <summary>The server holds no profile yet: it gets this device's.</summary>
	void OnNoCloudProfile()
	{
		SaveProfile(true);
	}

	/// <summary>
	/// The server copy, read after login: taken, with this device's merged in (SyncCompare), when it holds progress and
	/// this device none; offered beside this device's in the save-conflict popup when it is further on; else merged in.
	/// </summary>
	void OnCloudProfile(PlayerProfile cloud)
	{
		if (LocalProfile.IsEmpty() && !cloud.IsEmpty())
		{
			cloud.SyncCompare(LocalProfile);
			Take(cloud);
			SaveLocalProfile();
		}
		else if (cloud.MaxLevel > LocalProfile.MaxLevel)
			StartCoroutine(ShowSaveConflict(cloud));
		else
			LocalProfile.SyncCompare(cloud);
	}

	IEnumerator ShowSaveConflict(PlayerProfile cloud)
	{
		// The popup replaces the page shown: during the preload there is none yet, and the title would replace it.
		while (!MonoService<UIAssistant>.HasInstance() || string.IsNullOrEmpty(MonoService<UIAssistant>.Instance.GetCurrentPage()))
			yield return null;
		SaveConflictPopup.Show(new Dictionary<string, string> { { DeviceSave, Describe(LocalProfile) }, { CloudSave, Describe(cloud) } }, DeviceSave);
	}

	/// <summary>A save as the popup shows it: "date,levels,cherries" (stars).</summary>
	static string Describe(PlayerProfile profile)
	{
		return profile.LastSessionStart.ToString("yyyy-MM-dd HH:mm") + ",Level " + profile.MaxLevel
			+ ",Stars " + PlayerProfile.StarsCollectedOnProgressionRegion(profile.LevelProgression, 1, profile.MaxLevel);
	}

	/// <summary>The save the player chose is the one held and saved, to the server too.</summary>
	void OnSaveChosen(string key)
	{
		var backend = MonoService<BackendService>.Instance;
		var cloud = backend.PendingRemotePlayerProfile as PlayerProfile;
		backend.PendingRemotePlayerProfile = null;
		if (key == CloudSave && cloud != null)
			Take(cloud);
		SaveProfile(true);
	}

	static void Take(PlayerProfile profile)
	{
		MonoService<BackendService>.Instance.LocalProfile = profile;
		profile.PostLoad();
		RefreshMap();
	}

	/// <summary>The map, built from the profile held when its scene woke, is built again from the one held now.</summary>
	static void RefreshMap()
	{
		if (MapAssistant.Instance)
			MapAssistant.Instance.InitMap();
	}

	public PlayerProfile LocalProfile
	{
		get { return MonoService<BackendService>.HasInstance() ? MonoService<BackendService>.Instance.LocalProfile : null; }
	}

	/// <summary>True once the player has paid for anything.</summary>
	public static bool IsPayingPlayer
	{
		get { return HasInstance() && Instance.LocalProfile != null && Instance.LocalProfile.TotalPaidByUser > 0; }
	}

	/// <summary>Writes the profile to the device; onQueued runs once the write is under way.</summary>
	public void SaveLocalProfile(Action onQueued = null)
	{
		MonoService<BackendService>.Instance.SaveLocalData(LocalProfile);
		if (onQueued != null)
			onQueued();
	}

	/// <summary>Writes the profile to the device and sends it to the server; callback runs when the server took it.</summary>
	public void SaveProfile(bool force = false, Action callback = null)
	{
		MonoService<BackendService>.Instance.SaveData(LocalProfile, callback, force);
	}
}
