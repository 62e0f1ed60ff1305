using SharedCore;
using UnityEngine;

/// <summary>
/// Shows the update page when BackendService finds the installed build older than the server's build_version. It
/// listens from the moment it wakes, and BackendService waits for that (IsInit) before it broadcasts. The page gets
/// the force flag as its context: a forced update is one the player may not put off.
/// </summary>
public class UpdateGameVersionPopup : MonoBehaviour
{
	public static bool IsInit { get; private set; }

	void Awake()
	{
		Messenger.AddListener<bool>(BackendService.OnUpdateGameVersion, Show);
		IsInit = true;
	}

	void OnDestroy()
	{
		Messenger.RemoveListener<bool>(BackendService.OnUpdateGameVersion, Show);
		IsInit = false;
	}

	void Show(bool forceUpdate)
	{
		MonoService<UIAssistant>.Instance.ShowPage(nameof(UpdateGameVersionPopup), true, false, forceUpdate);
	}
}
