using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The meter that claimed gold gifts fill; a full meter pays gold. Input on the gift screen waits
/// while it moves.
/// </summary>
public class GoldGiftMeter : MonoBehaviour
{
	public static GoldGiftMeter Instance;

	/// <summary>Gifts still to claim before the meter pays out.</summary>
	public static int giftsToNextLevel;

	public Image fill;
	public float fillTime = 0.5f;

	public bool isBlocked { get; private set; }

	void Awake()
	{
		Instance = this;
	}

	/// <summary>Shows the gifts on the meter and how many more it needs.</summary>
	void OnEnable()
	{
		var gifts = MonoService<GoldGiftAssistant>.Instance;
		var onMeter = MonoService<ProfileAssistant>.Instance.LocalProfile.GoldGiftState.GiftsOnMeter;
		giftsToNextLevel = gifts.GiftsPerGold - onMeter;
		fill.fillAmount = (float)onMeter / gifts.GiftsPerGold;
	}

	void OnDisable()
	{
		isBlocked = false;
	}

	/// <summary>Moves the meter to progress (0..1); a meter that empties fills up first.</summary>
	public void Show(float progress)
	{
		if (!fill || !gameObject.activeInHierarchy)
			return;
		StopAllCoroutines();
		StartCoroutine(Fill(progress));
	}

	IEnumerator Fill(float progress)
	{
		isBlocked = true;
		float target = progress < fill.fillAmount ? 1f : progress;
		for (int pass = 0; pass < 2; pass++)
		{
			float from = fill.fillAmount, time = 0;
			while (time < fillTime)
			{
				time += Time.deltaTime;
				fill.fillAmount = Mathf.Lerp(from, target, time / fillTime);
				yield return null;
			}
			if (target == progress)
				break;
			fill.fillAmount = 0;
			target = progress;
		}
		isBlocked = false;
	}
}
