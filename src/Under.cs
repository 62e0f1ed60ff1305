using System.Collections;
using System.Collections.Generic;
using SharedCore;
using UnityEngine;

/// <summary>
/// A layer under a slot's chip (jam and the like). Each crush takes one level; at zero it is
/// collected through its UnderCollector, counts toward the goal named after it and goes away.
/// </summary>
public class Under : MonoBehaviour
{
	public int Level = 1;
	public Slot slot;

	/// <summary>Movement id on which the under was spread or protected; it takes no hit on that movement.</summary>
	public int spawnMoveCount = -1;

	public string sfx_hit_name = string.Empty;
	public Sprite[] sprites;
	public SpriteRenderer primarySprite;
	public Dictionary<string, string> Properties;

	[SerializeField]
	private int _scoresPerHit = 1;

	bool _destroying;

	public BoardData.UnderData UnderData
	{
		get { return new BoardData.UnderData { Id = name, Level = Level, Properties = Properties }; }
	}

	static int CurrentMovementId
	{
		get
		{
			var sessions = MonoService<SessionAssistant>.Instance;
			return sessions && sessions.CurrentSession ? sessions.CurrentSession.LastMovementId : -1;
		}
	}

	public void Initialize(Slot owner, BoardData.UnderData data)
	{
		slot = owner;
		Level = Mathf.Max(1, data.Level);
		Properties = data.Properties;
		transform.parent = owner.transform;
		transform.localPosition = Vector3.zero;
		RefreshSprite();
	}

	public void RefreshSprite()
	{
		if (primarySprite == null)
			primarySprite = GetComponent<SpriteRenderer>();
		if (primarySprite != null && sprites != null && sprites.Length > 0)
			primarySprite.sprite = sprites[Mathf.Clamp(Level - 1, 0, sprites.Length - 1)];
	}

	/// <summary>
	/// Takes one level. An under spread or protected on the current movement is skipped unless
	/// forced.
	/// </summary>
	public void Crush(bool force = false)
	{
		if (_destroying || (!force && spawnMoveCount >= 0 && spawnMoveCount == CurrentMovementId))
			return;

		Level--;
		if (Level > 0)
		{
			Messenger.Broadcast<Under>(Board.OnUnderHit, this);
			RefreshSprite();
			if (slot)
			{
				slot.Data.UnderData = UnderData;
				if (slot.SrcData != null)
					slot.SrcData.UnderData = slot.Data.UnderData;
			}
			return;
		}

		_destroying = true;
		Messenger.Broadcast<Under>(Board.OnUnderDestroy, this);
		var board = slot ? slot.Board : Board.Active;
		if (board)
			board.ReduceTargetCount(ChipColor.Random, -1, name, 1);
		if (slot && slot.Under == this)
			slot.Under = null;
		StartCoroutine(DestroyRoutine());
	}

	/// <summary>
	/// The chip above shielded the layer: it takes no hit for the rest of this movement.
	/// </summary>
	public void Protect()
	{
		spawnMoveCount = CurrentMovementId;
	}

	IEnumerator DestroyRoutine()
	{
		var collector = GetComponent<UnderCollector>();
		if (collector)
			yield return StartCoroutine(collector.PerformUnderCollection());
		Destroy(gameObject);
	}

	public void RequestDestroyUnder()
	{
		if (!_destroying)
		{
			_destroying = true;
			Destroy(gameObject);
		}
	}

	public int GetHitScore()
	{
		if (!string.IsNullOrEmpty(sfx_hit_name)) AudioAssistant.Shot(sfx_hit_name, 0.8f, 5);
		return _scoresPerHit;
	}

	public int GetClearingScore()
	{
		if (!string.IsNullOrEmpty(sfx_hit_name)) AudioAssistant.Shot(sfx_hit_name, 0.8f, 5);
		return _scoresPerHit;
	}
}
