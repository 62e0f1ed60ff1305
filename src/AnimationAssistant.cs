using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Plays the board's moves: the swap of two chips (kept when it makes a match or a mix, swapped
/// back otherwise) and the shock waves special chips send through the other chips.
/// </summary>
public class AnimationAssistant : MonoService<AnimationAssistant>
{
	public float SwapDuration = 0.2f;

	/// <summary>True while a swap plays; no other swap starts meanwhile.</summary>
	public bool swapping;

	Slot[] _allowedSlots;

	/// <summary>
	/// Tutorial: until the next swap, only a swap of these slots is accepted. Null lifts it.
	/// </summary>
	public void RestrictMovement(Slot[] allowedSlots)
	{
		_allowedSlots = allowedSlots == null || allowedSlots.Length == 0 ? null : allowedSlots;
	}

	public void SwapTwoItem(Chip a, Chip b)
	{
		SwapTwoItem(a, b, false, true);
	}

	/// <summary>
	/// A forced swap (booster hand) stays even without a match. countMove false spends no move.
	/// </summary>
	public void SwapTwoItem(Chip a, Chip b, bool force, bool countMove)
	{
		if (swapping || !a || !b || a == b || !a.Slot || !b.Slot || a.Destroying || b.Destroying)
			return;
		if (_allowedSlots != null && !(_allowedSlots.Contains(a.Slot) && _allowedSlots.Contains(b.Slot)))
			return;
		if (a.ProtectedByBlock() || b.ProtectedByBlock() || a.Slot.Paused || b.Slot.Paused)
			return;
		if (Mathf.Abs(a.X - b.X) + Mathf.Abs(a.Y - b.Y) != 1 && !force)
			return;
		_allowedSlots = null;
		StartCoroutine(SwapRoutine(a, b, force, countMove));
	}

	IEnumerator MoveViews(Chip a, Vector3 toA, Chip b, Vector3 toB)
	{
		var fromA = a.transform.position;
		var fromB = b.transform.position;
		for (float t = 0; t < SwapDuration; t += Time.deltaTime)
		{
			float k = Mathf.SmoothStep(0f, 1f, t / SwapDuration);
			if (a) a.transform.position = Vector3.Lerp(fromA, toA, k);
			if (b) b.transform.position = Vector3.Lerp(fromB, toB, k);
			yield return null;
		}
		if (a) a.transform.position = toA;
		if (b) b.transform.position = toB;
	}

	IEnumerator SwapRoutine(Chip a, Chip b, bool force, bool countMove)
	{
		swapping = true;
		a.swapping = b.swapping = true;
		var board = a.Board ? a.Board : Board.Active;
		Slot slotA = a.Slot, slotB = b.Slot;
		Vector3 posA = slotA.transform.position, posB = slotB.transform.position;

		if (a.CanMix(b) || b.CanMix(a))
		{
			var primary = a.CanMix(b) ? a : b;
			var secondary = primary == a ? b : a;
			yield return StartCoroutine(MoveViews(a, Vector3.Lerp(posA, posB, 0.5f), b, Vector3.Lerp(posB, posA, 0.5f)));
			board.BeginMove(a, b, true, countMove);
			swapping = false;
			yield return primary.StartCoroutine(primary.Mix(secondary, new Vector2(slotB.X, slotB.Y)));
			yield break;
		}

		// The swap is tried on the grid first, then undone until its animation ends.
		slotA.AtomicSwap(slotB, false, false);
		var solutions = board.FindSolutionsAround(slotA.X, slotA.Y).Concat(board.FindSolutionsAround(slotB.X, slotB.Y)).ToList();
		slotA.AtomicSwap(slotB, false, false);
		bool keep = solutions.Count > 0 || force;

		a.View.SwapNotify(slotA.X == slotB.X);
		b.View.SwapNotify(slotA.X == slotB.X);
		yield return StartCoroutine(MoveViews(a, posB, b, posA));
		if (keep)
		{
			slotA.AtomicSwap(slotB, true, true);
			board.BeginMove(a, b, false, countMove);
			board.ResolveSolutions(solutions);
		}
		else
		{
			yield return StartCoroutine(MoveViews(a, posA, b, posB));
			AudioAssistant.Shot("SwapBack", 1f, 0);
		}
		a.swapping = b.swapping = false;
		swapping = false;
	}

	/// <summary>
	/// Pushes every chip near row y away from it; the push weakens with distance and starts later
	/// the farther the chip is.
	/// </summary>
	public void RowExplode(int y, float distance, float force, float delayScale, float duration)
	{
		Impulse(slot => Mathf.Abs(slot.Y - y), slot => new Vector3(0, Mathf.Sign(y - slot.Y), 0), distance, force, delayScale, duration);
	}

	public void ColumnExplode(int x, float distance, float force, float delayScale, float duration)
	{
		Impulse(slot => Mathf.Abs(slot.X - x), slot => new Vector3(Mathf.Sign(slot.X - x), 0, 0), distance, force, delayScale, duration);
	}

	public void RadialExplode(Vector3 center, float radius, float force, float delayScale, float duration)
	{
		Impulse(slot => Vector2.Distance(new Vector2(slot.X, slot.Y), new Vector2(center.x, center.y)),
			slot => new Vector3(slot.X - center.x, center.y - slot.Y, 0).normalized, radius, force, delayScale, duration);
	}

	void Impulse(System.Func<Slot, float> distanceOf, System.Func<Slot, Vector3> directionOf, float reach, float force, float delayScale, float duration)
	{
		if (!Board.Active)
			return;
		foreach (var slot in Board.Active.GetSlots(allowChip: true))
		{
			float distance = distanceOf(slot);
			if (distance <= 0 || distance > reach)
				continue;
			float strength = force * (1f - distance / (reach + 1f));
			slot.Chip.View.AddImpulse(directionOf(slot) * strength, distance * delayScale, duration);
		}
	}
}
