using System.Collections;
using System.Linq;
using SharedCore;
using UnityEngine;

/// <summary>
/// Frosting over the columns it covers. Chips below it in those columns carry a
/// FoodFightCollector, so when they are crushed they fly up into it and take their value off its
/// level; at level 0 it is destroyed. Damage on its way is predicted, and once it would finish the
/// block, further chips are collected the ordinary way. Matches and effects do not hurt it.
/// </summary>
public class FoodFightBlock : IBlock
{
	private int _predictedDamage;

	public override bool EffectCrushable()
	{
		return false;
	}

	public override void BlockCrush(bool force)
	{
	}

	/// <summary>Whether a chip crushed in column x still flies into this block.</summary>
	public bool CanCollectColumn(int x)
	{
		return !destroying && Level - _predictedDamage > 0 && slots.Any(s => s && s.X == x);
	}

	public void PredictDamage(int amount)
	{
		_predictedDamage += amount;
	}

	/// <summary>Damage that has arrived: it leaves the prediction and comes off the level.</summary>
	public void TakeDamage(int amount)
	{
		_predictedDamage = Mathf.Max(0, _predictedDamage - amount);
		if (destroying)
		{
			return;
		}
		Level = Mathf.Max(0, Level - amount);
		if (Level > 0)
		{
			AudioAssistant.Shot("BlockHit");
			RefreshSprite();
			Messenger.Broadcast(Board.OnBlockHit, (IBlock)this, amount);
		}
		else
		{
			StartCoroutine(DestroyingRoutine());
		}
	}

	protected override IEnumerator DestroyingRoutine()
	{
		destroying = true;
		AudioAssistant.Shot("BlockCrush");
		LogicalDestroy();
		yield return base.DestroyingRoutine();
		Destroy(gameObject);
	}

	/// <summary>
	/// Hands every chip below the block in its columns to this block: a chip whose collector is
	/// not taken over yet gets a FoodFightCollector (value 1), and one collecting for another
	/// frosting that no longer takes its column moves to this one.
	/// </summary>
	private void Update()
	{
		if (destroying || slots.Count == 0 || !Board)
		{
			return;
		}
		foreach (Slot slot in Board.Slots)
		{
			if (!slot || !slot.Chip || !slots.Any(s => s && s.X == slot.X && s.Y < slot.Y) || slots.Contains(slot))
			{
				continue;
			}
			Chip chip = slot.Chip;
			FoodFightCollector collector = chip.GetComponent<FoodFightCollector>();
			if (chip.CollectorOverride == null)
			{
				if (!collector)
				{
					collector = chip.gameObject.AddComponent<FoodFightCollector>();
				}
				collector.associatedBlock = this;
				collector.value = 1;
				chip.CollectorOverride = collector;
			}
			else if (collector && chip.CollectorOverride == collector && (!collector.associatedBlock || !collector.associatedBlock.CanCollectColumn(slot.X)))
			{
				collector.associatedBlock = this;
			}
		}
	}
}
