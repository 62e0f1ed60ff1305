using UnityEngine;

/// <summary>
/// The icon that tells the player the game is syncing with the server. Its children show while a sync runs; when the
/// sync completes they stay up for completedShowSeconds so the player sees it end. The state is kept while no icon is
/// in the scene (BackendService shows it from its Awake) and applied when the icon wakes.
/// </summary>
public class IconSyncStatus : MonoBehaviour
{
	public float completedShowSeconds = 1f;

	static IconSyncStatus instance;
	static bool syncing;
	static float hideAt = -1f;

	public static void Show()
	{
		syncing = true;
		hideAt = -1f;
		Refresh();
	}

	public static void Hide()
	{
		syncing = false;
		hideAt = -1f;
		Refresh();
	}

	public static void SyncCompleted()
	{
		syncing = false;
		hideAt = Time.realtimeSinceStartup + (instance ? instance.completedShowSeconds : 0f);
		Refresh();
	}

	void Awake()
	{
		instance = this;
		Refresh();
	}

	void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}

	void Update()
	{
		if (hideAt >= 0f && Time.realtimeSinceStartup >= hideAt)
		{
			hideAt = -1f;
			Refresh();
		}
	}

	static void Refresh()
	{
		if (!instance)
			return;
		bool visible = syncing || hideAt >= 0f;
		foreach (Transform child in instance.transform)
			child.gameObject.SetActive(visible);
	}
}
