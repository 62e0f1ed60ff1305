/*
 * Drives what happens to a chip when it is crushed or mixed. It looks up a board target that
 * matches the chip's color and power id. For each of `numOfClones` it spawns a visual clone that
 * flies to the current cutscene character or that character's accessory, and each arrival reduces
 * the target count. `Crush` pauses the chip's slot until an animation "Continue" event or the
 * "Destroy" state, then waits for `inFlightCount` to reach zero. `GetTargetMapped` sets
 * `_MappedTargetId`, which `ReduceTargetCount` later reads. The pool hooks reset the clone
 * counters between uses.
 */
using UnityEngine;
using System;
using System.Collections;


public class ChipCollector : PooledComponentInterface
{
    /// <summary>
    /// These speed bounds feed the random flight duration of each clone, but `FlyTowards` replaces
    /// that duration whenever a `CharacterAccessoryHolder` instance exists.
    /// </summary>
    [Config("Fly to target ui for chip crush (minimum speed)")]
    public static float ChipCollectTargetPieceMinSpeed = 10.0f;

    [Config("Fly to target ui for chip crush (maximum speed)")]
    public static float ChipCollectTargetPieceMaxSpeed = 15.0f;

    [Config("Chip flying to a goal speed.")]
    public static float ChipCollectFlyToGoalSpeed = 12.0f;

    /// <summary>
    /// The pose speed and pause are used only when more than one clone flies, to fan the clones out
    /// before they leave.
    /// </summary>
    private static float ChipPoseFlySpeed = 3f;
    private static float ChipPosePauseTime = 0.15f;

    public virtual bool CollectorMixesFirst()
    {
        return true;
    }
    public static class ChipCollectorEvents
    {
        public static string OnCharacterCollectSuperFood = "CharacterCollectedSuperFood";
    }

    public Chip self = null;

    /// <summary>
    /// Falls back to `Board.Active` when there is no chip or the chip has no board.
    /// </summary>
    public Board Board { get { return null != self && null != self.Board ? self.Board : Board.Active; } }

    /// <summary>
    /// The crush handler closure and `Crush` share this flag so the slot is unpaused only once;
    /// only `OnRetrieve` clears it.
    /// </summary>
    protected SharedCore.ReferenceValue<bool> _crushUnpaused = new SharedCore.ReferenceValue<bool>(false);

    protected Animator Animator = null;

    

    [NonSerialized]
    public int numOfClones = 1;
    [NonSerialized]    
    public int extraCloneCount = 0;
    /// <summary>
    /// The flight loop uses `numOfClones` alone; `extraCloneCount` only enters this sum.
    /// </summary>
    public int TotalLogicalClones { get { return (numOfClones + extraCloneCount); } }
    
    protected TargetData _currentTarget = null;
    /// <summary>
    /// Holds the chip's `PowerId`, or 0 when `GetTargetMapped` had to fall back to a color-only
    /// target.
    /// </summary>
    protected int _MappedTargetId = 0;

    protected virtual void Awake()
    {
        self = GetComponent<Chip>();
        Animator = GetComponent<Animator>();
    }

    public virtual bool CountInScore()
    {
        return true;
    }
    public virtual bool CanMix(Chip secondary)
    {
        return false;
    }
    public virtual IEnumerator Mix(Chip secondary, Vector2 mixToLocation, bool isSecondary)
    {
        // The base mix only launches the collection flights; since `CanMix` returns false here,
        // subclasses decide real mixing.
        KickoffFlyToTargetIfNeeded();
        yield return 0;
    }
  
    protected void ReduceTargetCount(ChipColor color, int CollectionValue, int MultiplierCount)
    {
        // The multiplier is applied before the board count is reduced, so the board receives the
        // final amount.
        CollectionValue = Chip.ApplyMultiplier(CollectionValue, MultiplierCount);

        Board.ReduceTargetCount(color, _MappedTargetId, string.Empty, CollectionValue);
    }
    
    protected IEnumerator FlyToGoal(Chip chipToFly)
    {
        chipToFly.View.anim.SetTrigger("Bounce");
        yield return StartCoroutine(chipToFly.View.FlyTowards(self.View.Goal, false, ChipCollectFlyToGoalSpeed));
    }

    protected bool HasGoal()
    {
        // A goal at exactly the world origin counts as no goal.
        return self.View.Goal != Vector3.zero;
    }

    public int inFlightCount = 0;

    public virtual IEnumerator Crush()
    {
        AudioAssistant.Shot("ChipCrush", 1f, 0);
        // The slot stays paused until the "Continue" animation event or the "Destroy" state
        // releases it.
        self.Slot.Paused = true;     

        Animator.SetTrigger("Die");

        KickoffFlyToTargetIfNeeded();

        // on certain niceties, we are waiting for the animation event to fire
        SharedCore.AnimationEvents animationEvents = self.gameObject.GetComponent<SharedCore.AnimationEvents>();
        if (animationEvents)
        {
            // Releases the slot on the first "Continue" trigger; the flag makes later triggers do
            // nothing.
            animationEvents.onTrigger += delegate (string trigger)
            {
                if (!_crushUnpaused.Value && trigger == "Continue")
                {
                    _crushUnpaused.Value = true;
                    self.Slot.Paused = false;
                }
            };
        }

        // wait for the animation event to hit or if there aren't any event then wait for the destroy state
        while (!Animator.GetCurrentAnimatorStateInfo(0).IsName("Destroy"))
        {
            yield return 0;
        }

        // if we still didn't unpause, but have triggered the state then just unpause
        if (!_crushUnpaused.Value)
        {
            // Fallback for animations that never fire "Continue": reaching "Destroy" releases the
            // slot instead.
            _crushUnpaused.Value = true;
            self.Slot.Paused = false;
        }

        // `inFlightCount` covers clone creation and the pose phase only, because it drops as soon
        // as the final flight starts.
        while (inFlightCount > 0)
        {
            yield return 0;
        }
    }

    public void KickoffFlyToTargetIfNeeded()
    {
        // Also records `_MappedTargetId` as a side effect, which the arrival callback needs.
        _currentTarget = GetTargetMapped(self);

        //if we have a target we should lap it up
        if (null != _currentTarget && _currentTarget.Count > 0)
        {
            CharacterAccessory accessory = null;
            if (!!MonoService<CutSceneManager>.Instance.CurrentCharacter)
            {
                accessory = MonoService<CutSceneManager>.Instance.CurrentCharacter.GetAccessory(
                 TargetMethod.Collect, self.Color, self.PowerId);
            }
            // The destination is the accessory's collection target if one exists, else the
            // character. With no character nothing flies, and the chip's visual is left in place.
            var move = !!MonoService<CutSceneManager>.Instance.CurrentCharacter
                ? (!!accessory
                    ? accessory.CollectionTarget.gameObject
                    : MonoService<CutSceneManager>.Instance.CurrentCharacter.gameObject)
                : null;

            if (!!move)
            {
                // The ring pose runs only for multiple clones; a single clone flies straight to
                // the collector.
                bool doTween = numOfClones > 1;
                for (int i = 0; i < numOfClones; ++i)
                {
                    StartCoroutine(FlyToTargetCollectorAndDestroy(move, i, doTween, accessory));
                }

                // Each coroutine creates its clone before its first yield, so the clones already
                // exist when the original visual is destroyed.
                self.View.DestroyVisual();
            }
        }
    }

    protected virtual IEnumerator FlyToTargetCollectorAndDestroy(
        GameObject go, int index, bool isSetPose = false, CharacterAccessory accessory = null)
    {
        inFlightCount++;

        GameObject duplicateVisual;

        // For these chip types and for power id 10, the clone copies a pooled base chip's look
        // instead of the chip's own. Sorting order 8 + `numOfClones` − `index` draws earlier
        // clones on top; with 3 clones, indices 0, 1 and 2 get 11, 10 and 9.
        if (
            (self.chipType == "NorvedexFood")
            || (self.chipType == "SuperFood")
            || (self.chipType == "MTL")
            || (self.chipType == "M4V")
            || (self.chipType == "M4H")
            || (self.PowerId == 10)
            // let power chips go into collectors, too
        )
        {
            GameObject baseChipGO = self.BaseChip.Retrieve();
            baseChipGO.transform.SetParent(self.transform.parent, false);
            Chip baseChip = baseChipGO.GetComponent<Chip>();
            duplicateVisual = baseChip.View.CloneVisual(
                false,
                "Foreground",
                (8 + numOfClones - index)
            );
            baseChip.View.DestroyVisual();
            // The temporary base chip is returned to the pool once its visual has been copied.
            baseChipGO.Recycle();
        }
        else
        {
            duplicateVisual = self.View.CloneVisual(false, "Foreground", 8);
        }

        // Spreads the clones evenly around a unit circle on the z axis; with 4 clones the angles
        // are 0, 90, 180 and 270 degrees, each pose one unit from the clone.
        float rotateAngle = (float)index / (float)numOfClones * 360;
        Vector3 targetPose = duplicateVisual.transform.position
            + Quaternion.Euler(0, 0, rotateAngle) * new Vector3(0, 1, 0);

        var script = duplicateVisual.GetOrAddComponent<VisualCloneChip>();

        float flySpeed = Game.Random.Range(ChipCollectTargetPieceMinSpeed, ChipCollectTargetPieceMaxSpeed);

        if (isSetPose)
        {
            yield return script.StartCoroutine(
                    UnityExtension.FlyTowardsAtSpeed(
                    duplicateVisual, targetPose, ChipPoseFlySpeed, 3.0f, null, null));
            yield return new WaitForSeconds(ChipPosePauseTime);
        }

        // Captured at launch so the arrival callback uses the values as they were then, not the
        // chip's later state.
        int pieceValue = self.CollectionValue;
        int pieceMultiplier = self.MultiplierCount;
        ChipColor pieceColor = self.Color;
        if (null != accessory)
        {
            SharedCore.Messenger.Broadcast<CharacterAccessory, Chip>(
                    "CharacterAccessory.ChipOnTheWay", accessory, self);
        }

        // Runs on the clone's own component, so the flight outlives this coroutine. Duration is
        // distance divided by speed, e.g. 6 units at 12 gives 0.5 s. The count is reduced only if
        // the clone is still alive on arrival.
        script.StartCoroutine(FlyTowards(duplicateVisual, go.transform.position,
                    Vector2.Distance(duplicateVisual.transform.position, go.transform.position) / flySpeed, 3.0f,
                null, () => { 
                ReduceTargetCount(pieceColor, pieceValue, pieceMultiplier);
                if (null != accessory)
                {
                    SharedCore.Messenger.Broadcast<CharacterAccessory>(
                            "CharacterAccessory.ChipHasArrived", accessory);
                }
            }
        ));

        inFlightCount--;
    }

    /// <summary>
    /// Eases the subject from its start position to `target` with `MixInOut`. `callback` runs on
    /// each unfinished frame; `finishCallback` runs and the subject is recycled only if the subject
    /// still exists at the end.
    /// </summary>
    public static IEnumerator FlyTowards(GameObject subject,
        Vector3 target, float totalTime, float strength = 3.0f, System.Action callback = null, System.Action finishCallback = null)
    {
        Vector3 startPosition = subject.transform.position;
        
        float time = 0.0f;
        float progres01 = 0f;
        float scaling = 0f;
        float additionalAcceleration = 0f;

        AnimationCurve scalingCurve = null;
        AnimationCurve accelerationCurve = null;

        if (!!CharacterAccessoryHolder.Instance)
        {
            scalingCurve = CharacterAccessoryHolder.Instance.FoodFlightScale;
            accelerationCurve = CharacterAccessoryHolder.Instance.FoodAccelerationScale;
            if (CharacterAccessoryHolder.Instance.FoodFlyDownSpeed != 0f)
            {
                // A holder speed replaces the caller's duration, e.g. distance 8 at speed 4 gives
                // 2 s.
                totalTime = Vector2.Distance(subject.transform.position, target)/ CharacterAccessoryHolder.Instance.FoodFlyDownSpeed;
            }
            else
            {
                // With zero speed the loop is skipped and the subject snaps straight to the
                // target.
                totalTime = 0f;
            }
        }

        while (subject && time < totalTime)
        {
            subject.transform.position = UnityExtension.MixInOut(startPosition, target, time / totalTime, strength);

            // keep track of time
            time += Time.smoothDeltaTime + Time.smoothDeltaTime * additionalAcceleration;

            // bounds check
            if (time > totalTime)
            {
                // Clamping makes the next pass land exactly on the target instead of overshooting.
                time = totalTime; // just go, do not wait for acceleration!!!!
            }
            else
            {
                if (null != callback)
                {
                    callback();
                }
            }

            progres01 = time / totalTime;

            if (!!CharacterAccessoryHolder.Instance)
            {
                additionalAcceleration = accelerationCurve.Evaluate(progres01);
                if (additionalAcceleration.Equals(-1))
                {
                    // A factor of −1 would make each time step zero and stall the flight, so −0.95
                    // still moves time forward by 5% of a frame.
                    additionalAcceleration = -0.95f;
                }
                scaling = scalingCurve.Evaluate(progres01);
                subject.transform.localScale = new Vector3(scaling, scaling, scaling);
            }

            yield return 0;
        }

        // A subject destroyed mid-flight skips `finishCallback`, so no target count is reduced for
        // it.
        if (subject)
        {
            subject.transform.position = target;
            if (null != finishCallback)
            {
                finishCallback();
            }
            subject.Recycle();
        }
    }

    public virtual int Score()
    {
        return 0;
    }

    public override void OnRetrieve()
    {
        extraCloneCount = 0;
        numOfClones = 1;
        inFlightCount = 0;
        // Clearing the flag lets the next crush after reuse pause and release the slot again.
        _crushUnpaused.Value = false;
    }

    public override void OnRecycle()
    {
        extraCloneCount = 0;
        numOfClones = 1;
        inFlightCount = 0;
    }

    private TargetData GetTargetMapped(Chip chip)
    {
        // Tries an exact power-id target first, then a color target with power id 0. For example,
        // power id 10 with only a color target maps `_MappedTargetId` to 0.
        TargetData targetData = Board.GetTargetFor(chip.Color, chip.PowerId, string.Empty);
        _MappedTargetId = chip.PowerId;
        if (null == targetData)
        {
            targetData = Board.GetTargetFor(chip.Color, 0, string.Empty);
            if (null != targetData)
            {
                _MappedTargetId = 0;
            }
        }

        return targetData;
    }
}
