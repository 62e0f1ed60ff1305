using System.Collections;
using UnityEngine;

/// <summary>
/// Extends the base collector to wait for the coffee sack to start its destroy animation.
/// </summary>
public class CoffeeSackCollector : ChipCollector
{
	public Animator CoffeeSackAnimator;

	/// <summary>
	/// Blocks until the animator is in the Destroy state.
	/// </summary>
	public override IEnumerator Crush()
	{
		// Checks layer 0 only. The crush never completes until the animator reaches Destroy, which
		// CoffeeSackAttribute triggers.
		while(!CoffeeSackAnimator.GetCurrentAnimatorStateInfo(0).IsName("Destroy"))
		yield return 0;
	}
}
