using SharedCore;
using UnityEngine;

/// <summary>
/// The map's UI screen. Gold rewards on the map fly as coins from where they were earned to the
/// gold counter; each coin adds one gold to the profile when it arrives.
/// </summary>
public class MapScreen : CPanel
{
	public static MapScreen Instance;
	public const string OnLastCoinFlown = "MapScreen.OnLastCoinFlown";

	/// <summary>Coin picture that flies; instantiated under the screen.</summary>
	public GameObject coinPrefab;
	/// <summary>The gold counter the coins fly to.</summary>
	public Transform goldTarget;

	/// <summary>While above 0, reward flows hold their gold flights back.</summary>
	public int GoldFlyDelay;

	public static bool IsRegionProgressViewAnimating
	{
		get { return RegionProgressView.Instance != null && RegionProgressView.Instance.Animating; }
	}

	void Awake()
	{
		Instance = this;
	}

	/// <summary>Coins fly from a map (world) object.</summary>
	public Task FlyGoldTask(Transform origin, int amount, float duration, float interval)
	{
		var camera = Camera.main;
		return FlyGold(camera ? camera.WorldToScreenPoint(origin.position) : origin.position, amount, duration, interval);
	}

	/// <summary>Coins fly from a UI object.</summary>
	public Task FlyGoldTaskUITransform(Transform origin, int amount, float duration, float interval)
	{
		return FlyGold(origin.position, amount, duration, interval);
	}

	Task FlyGold(Vector3 start, int amount, float duration, float interval)
	{
		float elapsed = 0;
		int launched = 0, arrived = 0;
		return new Task("FlyGold", (t, dt) =>
		{
			elapsed += (float)dt;
			for (; launched < amount && elapsed >= launched * interval; launched++)
			{
				if (!coinPrefab || !goldTarget)
				{
					AddGold(ref arrived);
					continue;
				}
				var coin = (GameObject)Instantiate(coinPrefab, start, Quaternion.identity, transform);
				StartCoroutine(coin.FlyToAndDestroyInTime(goldTarget.position, duration, 3, null, () => AddGold(ref arrived)));
			}
			if (arrived < amount)
				return false;
			MonoService<ProfileAssistant>.Instance.SaveLocalProfile();
			Messenger.Broadcast(OnLastCoinFlown);
			return true;
		}, true, false);
	}

	static void AddGold(ref int arrived)
	{
		arrived++;
		MonoService<ProfileAssistant>.Instance.LocalProfile.HardCurrencyAmount++;
		ItemCounter.RefreshAll();
	}
}
