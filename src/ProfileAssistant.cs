using System;

/// <summary>
/// The player's profile as the game sees it. BackendService keeps it (loaded from profile.tg,
/// merged with the server copy); saving locally writes profile.tg, saving the profile also
/// sends it to the server vault.
/// </summary>
public class ProfileAssistant : MonoService<ProfileAssistant>
{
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
		if (LocalProfile == null)
		{
			Log.Warning("ProfileAssistant: no profile to save");
			return;
		}
		MonoService<BackendService>.Instance.SaveLocalData(LocalProfile);
		if (onQueued != null)
			onQueued();
	}

	/// <summary>Writes the profile to the device and sends it to the server; callback runs when the server took it.</summary>
	public void SaveProfile(bool force = false, Action callback = null)
	{
		if (LocalProfile == null)
		{
			Log.Warning("ProfileAssistant: no profile to save");
			return;
		}
		MonoService<BackendService>.Instance.SaveData(LocalProfile, callback, force);
	}
}
