using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One target of the active board in the target bar, with the count still to go. The target is
/// named by TargetId (a colour such as "Red", a power id, or a block name; the object's name when
/// empty), as TargetData.TargetId gives it.
/// </summary>
public class TargetDisplay : MonoBehaviour
{
	public string TargetId;
	public Text Counter;

	string Id
	{
		get { return string.IsNullOrEmpty(TargetId) ? name : TargetId; }
	}

	TargetData Target
	{
		get { return Board.Active ? Board.Active.Data.Targets.FirstOrDefault(t => t.TargetId == Id) : null; }
	}

	public bool HasTarget()
	{
		return Target != null;
	}

	// Counts from the frame it shows (the bar shows it as a board with its target starts).
	void OnEnable()
	{
		Update();
	}

	void Update()
	{
		var target = Target;
		if (Counter && target != null)
			Counter.text = Board.Active.GetRemaining(target).ToString();
	}
}
