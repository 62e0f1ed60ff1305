using System.Collections;
using SharedCore;
using UnityEngine;

/// <summary>
/// A plain obstacle filling its slots. Matches next to it and effects on it take one level each
/// (at most one hit per session event unless forced); at level 0 it is destroyed and frees its
/// slots.
/// </summary>
public class Block : IBlock
{
	private int lastHitEventCount = int.MinValue;

	public override bool CanBeCrushedByNearSlot()
	{
		return true;
	}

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
