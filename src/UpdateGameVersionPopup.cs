using SharedCore;
using UnityEngine;

/// <summary>
/// Shows the update page when BackendService finds the installed build older than the server's build_version. It
/// listens from the moment it wakes, and BackendService waits for that (IsInit) before it broadcasts. The page's
/// Update button leads to the store's page of the game; a forced update is one the player may not put off, so its
/// Later button shows only when the update is not forced.
/// </summary>
public class UpdateGameVersionPopup : MonoBehaviour
{
	public static bool IsInit { get; private set; }

	/// <summary>The store's page of the game, where the update is had.</summary>
	public string StoreUrl = "https://store.example";
	/// <summary>The page's button that puts the update off.</summary>
	public GameObject Later;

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
		Later.SetActive(!forceUpdate);
		MonoService<UIAssistant>.Instance.ShowPage(nameof(UpdateGameVersionPopup), true, false);
	}

	public void OnUpdateClick()
	{
		Application.OpenURL(StoreUrl);
	}

	/// <summary>The update put off: the page it covered shows again.</summary>
	public void OnLaterClick()
	{
		MonoService<UIAssistant>.Instance.HideCurrentPage();
	}
}
