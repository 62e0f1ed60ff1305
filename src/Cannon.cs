/*
 * A board block that gets primed when a chip is destroyed next to it or when it is force-crushed.
 * During the board's pre-settle phase it fires along each of its active sides and lays
 * underToSpread on every slot the shot reaches that has no under yet. When it has not been primed
 * and has a nonzero rotate amount, it turns its firing directions by quarter turns, at most once
 * per swap. ReactToBoardAboutToSettle registers it as a settle blocker, and
 * PerformPreSettleOperation then runs FireCannons or RotateCannons and waits for them to finish.
 * Side flags and rotate amount are read from and written to BlockData properties, and CannonView
 * is told about them to pick and orient the visual.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SharedCore;
using UnityEngine;

public class Cannon : IBlock
{
    //ViewBlock that controls how this cannon appears from all angles
    public CannonView CannonViewChild;

    /// <summary>
    /// Under data handed to Board.CreateUnder for every slot a shot covers.
    /// </summary>
    public BoardData.UnderData underToSpread;

    //The time between each cannon ball on the jam wall
    public float JamDelay = .01f;

    /// <summary>
    /// Kept in step with the four side flags by their setters. It never holds a side twice, and
    /// CannonView picks its view by how many entries it has.
    /// </summary>
    private readonly List<Side> _activeSides = new List<Side>();
    /// <summary>
    /// Quarter turns per rotation, read from the "Rotate" property. The sign picks the direction
    /// and 0 disables rotating.
    /// </summary>
    private int _rotateAmount;

    //How much time it takes to rotate to the next position
    public float RotationDuration = 1f;

    //The power of the impact that determines the rotational velocity
    public float RotateEasingStrength = 3f;
    /// <summary>
    /// Offset of 0 to 3 added to a side's index when choosing a firing direction.
    /// </summary>
    private int _currentRotation;
    private bool _activated;
    private bool _rotating;
    /// <summary>
    /// Swap number of the last rotation, compared with SwapEvent so the cannon rotates at most once
    /// per swap.
    /// </summary>
    private int _moveCountOfLastRotate;
    /// <summary>
    /// Swap number of the last activation. It limits firing to once per swap unless activation is
    /// forced.
    /// </summary>
    private int _moveCountOfLastFiring;

    /// <summary>
    /// Fallback timeouts in seconds, used when an animation event never arrives.
    /// </summary>
    public float MaxTimeWaitForPrimingAnimation = 1f;
    public float MaxTimeWaitForFiringAnimation = 1f;
    public float MaxTimeWaitForDestroyAnimation = 3f;
    public float DestructionSoundDelay = .5f;

    private bool _cannonLeftBackingVar;
    private bool _cannonRightBackingVar;
    private bool _cannonTopBackingVar;
    private bool _cannonBottomBackingVar;

    /// <summary>
    /// Set by animation callbacks and polled, then cleared, by the coroutines that wait on them.
    /// </summary>
    private bool _finishedPriming;
    private bool _readyToFire;
    private bool _finishedAnimatingDestroy;

    //Don't allow layering of cannons, because it causes weird behavior with numbers
    private static int _cannonsActivelyFiring = 0;

    public override int BlockingResolutionPriority => _activated ? 50 : 49;

    /// <summary>
    /// Charges are counted in Level only when InitialHealth is positive. Otherwise Level is never
    /// decremented and the cannon never destroys itself after firing.
    /// </summary>
    public bool HasCharges => InitialHealth > 0;

    //_cannonLeft doesn't mean cannon is on the left
    //it means 'cannon.asside(Side.Left).active'
    private bool _cannonLeft
    {
        get { return _cannonLeftBackingVar; }
        // Adds or removes the side in _activeSides before storing the flag. The Contains checks
        // keep the list duplicate-free; the other three sides work the same way.
        set
        {
            if (value && !_activeSides.Contains(Side.Left))
            {
                _activeSides.Add(Side.Left);
            }
            else if (!value && _activeSides.Contains(Side.Left))
            {
                _activeSides.Remove(Side.Left);
            }
            _cannonLeftBackingVar = value;
        }
    }
    private bool _cannonRight
    {
        get { return _cannonRightBackingVar; }
        set
        {
            if (value && !_activeSides.Contains(Side.Right))
            {
                _activeSides.Add(Side.Right);
            }
            else if (!value && _activeSides.Contains(Side.Right))
            {
                _activeSides.Remove(Side.Right);
            }
            _cannonRightBackingVar = value;
        }
    }
    private bool _cannonTop
    {
        get { return _cannonTopBackingVar; }
        set
        {
            if (value && !_activeSides.Contains(Side.Top))
            {
                _activeSides.Add(Side.Top);
            }
            else if (!value && _activeSides.Contains(Side.Top))
            {
                _activeSides.Remove(Side.Top);
            }
            _cannonTopBackingVar = value;
        }
    }
    private bool _cannonBottom
    {
        get { return _cannonBottomBackingVar; }
        set
        {
            if (value && !_activeSides.Contains(Side.Bottom))
            {
                _activeSides.Add(Side.Bottom);
            }
            else if (!value && _activeSides.Contains(Side.Bottom))
            {
                _activeSides.Remove(Side.Bottom);
            }
            _cannonBottomBackingVar = value;
        }
    }

    /// <summary>
    /// Any value other than the four sides counts as inactive.
    /// </summary>
    private bool CannonSideActive(Side side)
    {
        if (side == Side.Bottom) return _cannonBottom;

        if (side == Side.Top) return _cannonTop;

        if (side == Side.Left) return _cannonLeft;

        if (side == Side.Right) return _cannonRight;

        return false;
    }

    /// <summary>
    /// True only when there is a rotate amount and no rotation has happened yet during the current
    /// swap.
    /// </summary>
    protected bool CanRotate => _rotateAmount != 0 && _moveCountOfLastRotate < MonoService<SessionAssistant>.Instance.CurrentSession.SwapEvent;

    /// <summary>
    /// Same test ActivateCannon applies when it is not forced.
    /// </summary>
    public bool CanBeActivated => (!_activated && _moveCountOfLastFiring < MonoService<SessionAssistant>.Instance.CurrentSession.SwapEvent);

    public override BoardData.BlockData BlockData
    {
        get
        {
            // Side flags are written as "1" or "0" and the rotate amount as a decimal integer,
            // matching what the setter parses.
            var blockData = new BoardData.BlockData
            {
                Id = name,
                Group = GroupId,
                Level = Level,
                Properties = new Dictionary<string, string>
                {
                    {"Left", _cannonLeft ? "1" : "0"},
                    {"Right", _cannonRight ? "1" : "0"},
                    {"Top", _cannonTop ? "1" : "0"},
                    {"Bottom", _cannonBottom ? "1" : "0"},
                    {"Rotate", _rotateAmount.ToString()}
                }
            };

            return blockData;
        }
        set
        { 
            // A missing key leaves its string null, so that side becomes inactive. A null rotate
            // converts to 0, while non-numeric text throws from Convert.ToInt32.
            if (value.Properties != null)
            {
                string cannonLeft;
                value.Properties.TryGetValue("Left", out cannonLeft);
                string cannonRight;
                value.Properties.TryGetValue("Right", out cannonRight);
                string cannonTop;
                value.Properties.TryGetValue("Top", out cannonTop);
                string cannonBottom;
                value.Properties.TryGetValue("Bottom", out cannonBottom);
                string rotate;
                value.Properties.TryGetValue("Rotate", out rotate);

                _cannonLeft = cannonLeft == "1";
                _cannonRight = cannonRight == "1";
                _cannonTop = cannonTop == "1";
                _cannonBottom = cannonBottom == "1";
                _rotateAmount = Convert.ToInt32(rotate);
            }

            // The base setter runs after the cannon's own fields are set.
            base.BlockData = value;
        }
    }    

    /// <summary>
    /// Resets per-game state. The active-firing count is static, so this also clears it for every
    /// cannon.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();
        RefreshSprite();
        _activated = false;
        _rotating = false;
        Destructible = HasCharges;
        _cannonsActivelyFiring = 0;
        _currentRotation = 0;
        _moveCountOfLastRotate = 0;
        // Starting at -1 lets the cannon activate on any non-negative SwapEvent, for example -1 <
        // 0 on the first swap.
        _moveCountOfLastFiring = -1;
        if (CannonViewChild)
        {
            CannonViewChild.Initialize(_activeSides, _rotateAmount, Level);
        }
    }

    /// <summary>
    /// The parameters are ignored. If no CannonView is assigned, it looks for one among the
    /// children before rebuilding the view from the current sides, rotation and charges.
    /// </summary>
    public override void RefreshSprite(SpriteRenderer targetSpriteToReplace = null, Sprite[] spriteList = null)
    {
        if (CannonViewChild == null)
        {
            CannonViewChild = GetComponentInChildren<CannonView>();
        }

        if (CannonViewChild)
        {
            CannonViewChild.Initialize(_activeSides, _rotateAmount, Level);
        }
        else
        {
            Log.Error("There no CannonViewChild");
        }
    }

    /// <summary>
    /// Both normal and bonus chip destruction can prime the cannon. Board creation resets the
    /// rotation swap counter.
    /// </summary>
    protected override void OnEnable()
    {
        Messenger.AddListener<Chip>(Board.OnChipDestroyStart, ReactToChipDestruction);
        Messenger.AddListener<Chip>(Board.OnBonusChipDestroy, ReactToChipDestruction);
        Messenger.AddListener<Board>(Board.OnBoardCreated, ReactToBoardCreated);

        base.OnEnable();
    }

    protected override void OnDisable()
    {
        Messenger.RemoveListener<Chip>(Board.OnChipDestroyStart, ReactToChipDestruction);
        Messenger.RemoveListener<Chip>(Board.OnBonusChipDestroy, ReactToChipDestruction);
        Messenger.RemoveListener<Board>(Board.OnBoardCreated, ReactToBoardCreated);

        // Clears in-flight flags so a re-enabled cannon does not resume a half-finished firing or
        // rotation.
        _activated = false;
        _rotating = false;
        _finishedPriming = false;
        _readyToFire = false;
        _finishedAnimatingDestroy = false;

        base.OnDisable();
    }

    /// <summary>
    /// Skips the base destroy when the object is already inactive.
    /// </summary>
    protected override void LogicalDestroy()
    {
        //Don't play destruction twice
        if (isActiveAndEnabled && gameObject.activeInHierarchy)
        {
            base.LogicalDestroy();
        }
    }

    /// <summary>
    /// Plays the destroy animation and a delayed sound, then waits for the animation callback or
    /// MaxTimeWaitForDestroyAnimation seconds, whichever comes first.
    /// </summary>
    protected override IEnumerator DestroyingRoutine()
    {
        CannonViewChild.TriggerDestructionAnimation(SetDestructionAnimationFinished);
        MonoService<AudioAssistant>.Instance.ShotDelay("sfx_jam_cannon_destroy", DestructionSoundDelay, 1f, 2);

        //Just in case the animation event doesn't fire, for some reason
        var startTime = Time.time;
        while (!_finishedAnimatingDestroy)
        {
            yield return null;

            if (Time.time > startTime + MaxTimeWaitForDestroyAnimation)
            {
                break;
            }
        }
        _finishedAnimatingDestroy = true;
    }

    /// <summary>
    /// force skips the once-per-swap check but not the burn-down check. Recording the swap number
    /// is what stops a second activation within the same swap.
    /// </summary>
    public void ActivateCannon(bool force = false)
    {
        if (force || 
            (!_activated && _moveCountOfLastFiring < MonoService<SessionAssistant>.Instance.CurrentSession.SwapEvent))
        {
            if (Board.BurnDownStartedOnThisBoard)
            {
                return;
            }

            _activated = true;
            _moveCountOfLastFiring = MonoService<SessionAssistant>.Instance.CurrentSession.SwapEvent;
            CannonViewChild.TriggerPrimingAnimation(SetPrimingFinished);
            AudioAssistant.Shot("sfx_jam_cannon_activate", 1f, 2);
        }
    }

    private void SetPrimingFinished()
    {
        _finishedPriming = true;
    }

    private void SetReadyToFire()
    {
        _readyToFire = true;
    }

    private void SetDestructionAnimationFinished()
    {
        _finishedAnimatingDestroy = true;
    }

    /// <summary>
    /// Only forced crushes prime the cannon, and ActivateCannon is called unforced, so the
    /// once-per-swap rule still holds.
    /// </summary>
    public override void BlockCrush(bool force)
    {
        if (force)
        {
            ActivateCannon();
        }
    }

    /// <summary>
    /// Walks one ray from the cannon's first slot. The direction is the side index plus the current
    /// rotation, for example rotation 1 and side 0 give Side 1. The ray steps max(Width, Height)
    /// times and does not stop at blocks: non-destructible blocks are passed over, not covered.
    /// JamDelay is waited after every step, including empty ones, and the shared counter lets
    /// FireCannons wait until all rays have ended.
    /// </summary>
    private IEnumerator FireCannon(int i)
    {
        _cannonsActivelyFiring++;
        var direction = Utils.SideOffset((Side)((_currentRotation + i) % 4));
        int2 currentPosition = new int2(slots[0].X, slots[0].Y);

        for (var j = 0; j < Mathf.Max(Board.Width, Board.Height); ++j)
        {
            currentPosition += direction;
            var slot = Board.Active[currentPosition];
            if (slot && !slot.Under)
            {
                if (!slot.Block || slot.Block.Destructible)
                {
                    var under = Board.CreateUnder(slot.X, slot.Y, underToSpread);   
                    if (under)
                    {
                        // Stamps the new under with the last movement id.
                        under.spawnMoveCount = MonoService<SessionAssistant>.Instance.CurrentSession.LastMovementId;
                    }
                }
            }

            if (JamDelay > 0)
            {
                yield return new WaitForSeconds(JamDelay);
            }
        }

        _cannonsActivelyFiring--;
    }

    /// <summary>
    /// Runs in a fixed order: wait for priming, trigger the firing animation, wait for its event,
    /// start one ray per active side, spend a charge, wait for rays to end, and possibly
    /// self-destruct. Each wait is capped by its MaxTimeWait timeout.
    /// </summary>
    public IEnumerator FireCannons()
    {
        //Wait for the priming animation to finish
        var startTime = Time.time;
        while (!_finishedPriming)
        {
            yield return null;

            if (Time.time > startTime + MaxTimeWaitForPrimingAnimation)
            {
                break;
            }
        }
        _finishedPriming = false;

        //Fire Cannon
        startTime = Time.time;
        CannonViewChild.TriggerFiringAnimation(SetReadyToFire);
        AudioAssistant.Shot("sfx_jam_cannon_fire", 1f, 1);

        //Wait for the firing animation to finish
        while (!_readyToFire)
        {
            yield return null;

            if (Time.time > startTime + MaxTimeWaitForFiringAnimation)
            {
                break;
            }
        }
        _readyToFire = false;

        // Side flags are in the cannon's own frame; the rotation is applied inside FireCannon.
        for (var i = 0; i < 4; i++)
        {
            if (!CannonSideActive((Side)i))
            {
                continue;
            }
            
            StartCoroutine(FireCannon(i));

        }
        
        if (HasCharges)
        {
            Level--;
            CannonViewChild.UpdateCharges(Level);
        }

        yield return null;

        // The counter is static, so this waits for rays from every cannon firing at the time, not
        // only this one.
        while (_cannonsActivelyFiring != 0)
        {
            yield return null;
        }

        // Destroys after the last charge, for example Level 1 drops to 0 and the cannon is
        // destroyed. The animation finishes before LogicalDestroy.
        if (HasCharges && Level < 1)
        {
            //Synchronous destroy
            yield return StartCoroutine(DestroyingRoutine());
            LogicalDestroy();
        }

        // Cleared last because PerformPreSettleOperation polls it to know firing is done.
        _activated = false;
    }

    public IEnumerator RotateCannons()
    {
        _rotating = true;
        _moveCountOfLastRotate = MonoService<SessionAssistant>.Instance.CurrentSession.SwapEvent;

        // Keeps the rotation within 0 to 3. For example, 0 plus -1 gives -1, then +4 gives 3; 2
        // plus 3 gives 5, then %4 gives 1.
        _currentRotation += _rotateAmount;
        if (_currentRotation < 0)
        {
            _currentRotation += 4;
        }

        _currentRotation %= 4;

        // Each quarter step is -90 degrees visually, so a rotate of 1 turns the turret -90
        // degrees.
        yield return StartCoroutine(RotateTurret(_rotateAmount * -90));
        _rotating = false;
    }

    private IEnumerator RotateTurret(float amount)
    {
        yield return StartCoroutine(CannonViewChild.RotateTurret(amount, RotationDuration, RotateEasingStrength));
    }

    protected override void ReactToBoardAboutToSettle(Board board)
    {
        // Blocks settling only when there is firing or rotating to do, and never once burn-down
        // has started.
        if (_activated || CanRotate)
        {
            if (!board.BurnDownStartedOnThisBoard)
            {
                board.RegisterSettleBlocker(this);
            }
        }
    }

    /// <summary>
    /// Firing takes precedence; a primed cannon does not rotate during the same settle. It waits
    /// until both flags clear or MaximumWaitForDestructionTime has passed.
    /// </summary>
    public override IEnumerator PerformPreSettleOperation()
    {
        var waitStartTime = Time.time;
        if (_activated)
        {
            StartCoroutine(FireCannons());
        }
        else if (CanRotate)
        {
            StartCoroutine(RotateCannons());
        }

        while ((_activated || _rotating) && Time.time < waitStartTime + MaximumWaitForDestructionTime)
        {
            yield return null;
        }
    }

    private void ReactToChipDestruction(Chip chip)
    {
        // Distance 1 means one of the four orthogonal neighbours of the cannon's first slot.
        if (chip && Utils.GetTaxicabDistance(slots[0].X, slots[0].Y, chip.X, chip.Y) == 1)
        {
            ActivateCannon();
        }
    }

    private void ReactToBoardCreated(Board board)
    {
        if (MonoService<SessionAssistant>.Instance.CurrentSession)
        {
            // Treats the current swap as already rotated, so the first rotation happens only after
            // a later swap.
            _moveCountOfLastRotate = MonoService<SessionAssistant>.Instance.CurrentSession.SwapEvent;
        }
    }
}
