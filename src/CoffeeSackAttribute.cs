using System.Collections;
using SharedCore;
using UnityEngine;

/// <summary>
/// Implements the chip behavior then the coffee bean chip is spawned from a coffee sack.
/// </summary>
public class CoffeeSackAttribute : ChipAttribute
{
	#region Animation Key Constants
	public const string MergeAnimKey = "Merge";
	public const string DestroyAnimKey = "Destroy";
	#endregion Animation Key Constants

	#region Public Properties
	public Animator CoffeeSackAnimator;
	/// <summary>
	/// The animation events implementer. Set this if it is not a child of the 
	/// key-bound object (coffee sack) this attribute is attached to.
	/// </summary>
	public AnimationEvents AnimEvents;
	public float MaximumTimeUntilBeanCreation = 3f;
	public float MergeDuration = 0.5f;
	#endregion Public Properties

	#region Public Properties
	/// <summary>
	/// The chip this chp is merging into.
	/// </summary>
	public Chip MergeTarget { get; set; }
	#endregion Public Properties

	#region Override ChipAttribute
	public override bool ImplementsCrushStart { get { return true; } }

	public override IEnumerator CrushStart(bool crushedByMatch = false)
	{
		// The slot stays paused for the whole crush start and is released just before the finished
		// flag is set.
		Self.Slot.Paused = true;
		_crushStartOperationsFinished = false;
		CoffeeSackAnimator.SetTrigger(MergeAnimKey);

		float timeWaiting = 0f;
		// Only a match crush waits here, for the match reactor to assign MergeTarget, and at most
		// MaximumTimeUntilBeanCreation seconds.
		while(crushedByMatch && (!MergeTarget && timeWaiting < MaximumTimeUntilBeanCreation))
		{
			timeWaiting += Time.smoothDeltaTime;
			yield return 0;
		}

		// Fly to the midpoint and the target
		if(MergeTarget && MergeTarget != Self)
		{
			if(MergeTarget != Self)
			{
				// Both chips fly through the point halfway between the two views.
				ReferenceValue<Vector3> midPoint = new ReferenceValue<Vector3>((MergeTarget.View.transform.position + Self.View.transform.position) / 2f);

				// Since the target is warping to the combined center point, bring the thing under control to it
				Self.View.StartCoroutine(Self.View.gameObject.WeightedFlyTowards(midPoint, MergeTarget.View.transform, MergeDuration, 2f, 3f));
			}
			// Only sacks merging into another chip spend MergeDuration here.
			yield return new WaitForSeconds(MergeDuration);
		}

		// Destroy the other chip
		if(MergeTarget && MergeTarget != Self)
		{
			Self.View.DestroyVisual();
		}

		// Merge time counts against the same cap, so a long merge shortens or skips the wait for
		// the bean trigger.
		timeWaiting += MergeDuration;
		CoffeeSackAnimator.SetTrigger(DestroyAnimKey);

		ReferenceValue<bool> _readyForBean = new ReferenceValue<bool>();

		// Wait for the event or the maximum wait to expire
		if(AnimEvents)
		{
			// Without AnimEvents nothing sets the flag, and the loop below runs until the cap.
			AnimEvents.onTrigger += (trigger) => 
			{
				if(trigger == "CreateBean")
				_readyForBean.Value = true;			
			};
		}

		// Ends on the "CreateBean" trigger or when the total wait reaches the cap, whichever comes
		// first.
		while(!_readyForBean.Value && timeWaiting < MaximumTimeUntilBeanCreation)
		{
			timeWaiting += Time.smoothDeltaTime;
			yield return 0;
		}

		// Create a bean
		if(!crushedByMatch || MergeTarget == Self)
		{
			// Only the merge target, or a sack not crushed by a match, spawns a bean. A merged
			// group therefore yields one bean.
			Self.Board.CreateChip(Self.X, Self.Y, ChipColor.Brown, 0, true);
		}

		Self.Slot.Paused = false;
		_crushStartOperationsFinished = true;
	}

	public override void OnRecycle()
	{
		base.OnRecycle();
		// Cleared so a pooled chip does not merge toward a previous target.
		MergeTarget = null;
	}
	#endregion Override ChipAttribute
}
