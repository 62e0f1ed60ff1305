/*
 * A pooled highlight placed on a board slot and driven by animator parameters and animation
 * frames. Initialize sets the targeting, lightning and initialized animator flags, moves the
 * object onto the slot, parents it there and adds the given callbacks. InIdle and CrushSlot are
 * attached to animation frames, AdvanceToClearance triggers the clear transition, and
 * AnimationsEnded runs the ended callback and recycles the object. OnRecycle clears the slot and
 * callbacks, so a reused instance starts without them.
 */
using System;
using UnityEngine;

public class SugarShockTileHighlight : PooledComponentInterface
{
    // animation keys
    public const string TargetingHighlightAnimKey = "IsTargetHighlight";
    public const string InitializedAnimKey = "Initialized";
    public const string WithLightningAnimKey = "WithLightning";
    public const string ClearHighlightTrigger = "ClearHighlight";

    // references
    public Animator AnimationController;

    // internal variables
    protected System.Action _onAnimationEndedCallback;
    protected System.Action _inIdleCallback;
    protected Slot _slot;

    public override void OnRecycle()
    {
        _onAnimationEndedCallback = null;
        _inIdleCallback = null;
        _slot = null;
    }

    public override void OnRetrieve()
    {
    }

    public void Initialize(Slot slot, bool isTargeting, bool withLightning, Action inIdleCallback, Action endedCallback = null)
    {
        AnimationController.SetBool(TargetingHighlightAnimKey, isTargeting);
        AnimationController.SetBool(WithLightningAnimKey, withLightning);
        AnimationController.SetBool(InitializedAnimKey, true);
        _slot = slot;
        // Assigning transform.parent keeps the world position, so the highlight stays centred on
        // the slot after parenting.
        transform.position = slot.transform.position;
        transform.parent = slot.transform;
        // Callbacks are combined with +=, so two Initialize calls without a recycle run both sets.
        // A null endedCallback adds nothing.
        _onAnimationEndedCallback += endedCallback;
        _inIdleCallback += inIdleCallback;
    }

    public void AdvanceToClearance()
    {
        AnimationController.SetTrigger(ClearHighlightTrigger);
    }


    // attached to the last frame of the crush animation
    public void CrushSlot()
    {
        if (_slot)
        {
            if (_slot.Chip)
            {
                // Score is set only when the slot still holds a chip, using the current cut-scene
                // character's favorite color, or ChipColor.Random when there is no character. The
                // crush still runs for an empty slot.
                MonoService<ScoreAssistant>.Instance.SetChipScore(_slot, MonoService<ScoreAssistant>.Instance.ChipBaseScoreOnClearance, MonoService<CutSceneManager>.Instance.CurrentCharacter 
                                                                        ? MonoService<CutSceneManager>.Instance.CurrentCharacter.FavoriteColor : ChipColor.Random);
            }
            _slot.CrushSlot(false, false, true, false);
        }
    }

    // attached to the last frame of the Targeting loop animation
    public void InIdle()
    {
        if (_inIdleCallback != null)
        {
            _inIdleCallback();
        }
    }

    public void AnimationsEnded ()
    {
        if (_onAnimationEndedCallback != null)
        {
            _onAnimationEndedCallback();
        }
        // The ended callback runs before recycling, while the slot and callbacks are still set.
        gameObject.Recycle();
    }
}
