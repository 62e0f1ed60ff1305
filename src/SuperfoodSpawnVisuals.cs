using System.Collections;
using UnityEngine;

/// <summary>
/// Plays a chip's creation effect (a pooled item named CreateAnimationAssetName, tinted like the
/// chip) and reports when it is over. On a chip prefab it plays one frame after each enable; a
/// caller that adds it at run time sets the name and calls ManualInitialize instead.
/// </summary>
public class SuperfoodSpawnVisuals : MonoBehaviour
{
	public string CreateAnimationAssetName = "SuperFood_Creation";

	public bool CreationVisualsComplete { get; private set; }

	private bool _started;

	private void OnEnable()
	{
		if (!_started)
		{
			CreationVisualsComplete = false;
			StartCoroutine(AutoInitialize());
		}
	}

	private void OnDisable()
	{
		_started = false;
	}

	private IEnumerator AutoInitialize()
	{
		yield return null;
		if (!_started)
		{
			ManualInitialize();
		}
	}

	public void ManualInitialize()
	{
		_started = true;
		CreationVisualsComplete = false;
		StartCoroutine(PlayCreation());
	}

	/// <summary>Completes when the effect is over, or at once should the effect fail to come.</summary>
	private IEnumerator PlayCreation()
	{
		try
		{
			GameObject effect = MonoService<ContentAssistant>.Instance.GetPooledItem(CreateAnimationAssetName, transform);
			if (effect)
			{
				effect.transform.localPosition = Vector3.zero;
				Chip chip = GetComponent<Chip>();
				ChipColorBroadcaster broadcaster = effect.GetComponent<ChipColorBroadcaster>();
				if (broadcaster && chip)
				{
					broadcaster.Initialize(chip.View);
				}
				effect.SetActive(true);
				yield return StartCoroutine(ChipAttribute.BlockForEffect(effect));
			}
		}
		finally
		{
			CreationVisualsComplete = true;
		}
	}
}
