/*
 * Abstract base that caches its Chip in Awake and registers the chip's matchable axes in Start;
 * subclasses implement DoPostMatchSpawn.
 */
using UnityEngine;

public abstract class MatchedChipReactor : MonoBehaviour
{
	protected Chip _chip;

	protected virtual void Awake()
	{
		_chip = GetComponent<Chip>();
	}

	protected virtual void Start()
	{
		if (_chip && _chip.MatchableProperties != null)
		{
			foreach (Chip.MatchableAxes matchableProperty in _chip.MatchableProperties)
			{
				global::Chip.RegisterMatchReactionAxes(matchableProperty);
			}
		}
	}

	public abstract void DoPostMatchSpawn(Solution solution);
}
