using System.Collections;
using SharedCore;
using UnityEngine;

/// <summary>
/// Ice over a chip: the chip stays in its slot but cannot be destroyed while covered. Matching
/// that chip, or an effect on the slot, takes one level (at most one hit per session event unless
/// forced); at level 0 the ice breaks and the chip is free.
/// </summary>
public class Ice : IBlock
{
	private int lastHitEventCount = int.MinValue;

	public override void BlockCrush(bool force)
	{
		int eventCount = MonoService<SessionAssistant>.Instance.CurrentSession.EventCount;
		if (destroying || !Destructible || (lastHitEventCount == eventCount && !force))
		{
			return;
		}
		lastHitEventCount = eventCount;
		Level--;
		if (Level > 0)
		{
			AudioAssistant.Shot("BlockHit");
			RefreshSprite();
			Messenger.Broadcast(Board.OnBlockHit, (IBlock)this, 1);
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
}
