/*
 * Runs a bomb-throwing minigame. After the board settles and the base activation plays, it throws
 * up to MaxBombs bombs from the point where the character released its bomb, aiming each at chip
 * goals, picnic baskets or any food. Activate drives the sequence, and OnEnable hooks the
 * character's SpawnEffect so the released bomb lands in thrownBomb. StartMinigame picks every
 * target in one pass, applying collection progress and predicted damage at once so later picks
 * skip goals that will already be met. Each pick starts BombTargetChipAndResolve, which flies a
 * pooled bomb, detonates it and crushes the chip or has a basket absorb it. The shared
 * _effectsInAction counter lets StartMinigame wait until every flight and explosion ends, and the
 * first impact shakes the camera once.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Minigame that targets and delivers candies in the picnic baskets for use during Jam Sessions
/// </summary>
public class PicnicBasketMinigame : IMinigame
{
    public List<IBlock> neighborsOfTarget;

    /// <summary>
    /// Material swapped onto every pooled bomb in SpawnBombForThrowing, replacing whatever the
    /// pooled copy carried.
    /// </summary>
    public Material umamiBombNoZMaterial;
    /// <summary>
    /// Explosion effect that DetonateBomb retrieves from the pool under the hit slot.
    /// </summary>
    public GameObject explodePrefab;
    /// <summary>
    /// Set by the SpawnEffect unparent callback. StartMinigame polls until it is non-null, reads
    /// its position as the launch point for every bomb, then recycles it and resets it to null.
    /// </summary>
    private GameObject thrownBomb;

    /// <summary>
    /// Assigned in Awake, so it refers to whichever instance woke most recently.
    /// </summary>
    [HideInInspector] public static PicnicBasketMinigame m;

    /// <summary>
    /// Counts running bomb flights and detonations. Each coroutine increments it on start and
    /// decrements it on finish, and StartMinigame does not return until it falls back to zero.
    /// </summary>
    private int _effectsInAction = 0;
    /// <summary>
    /// One-shot callback armed by StartMinigame and consumed by OnBombHitBoard at the first impact.
    /// </summary>
    private System.Action _onFirstBombExplode;

    /// <summary>
    /// Cached from the character's SpawnEffect in OnEnable; every thrown bomb is a pooled copy of
    /// it.
    /// </summary>
    private GameObject UmamiBombPrefab;

    /// <summary>
    /// Upper bound on bombs per activation. Activate clamps the session's eaten food to it, so 7
    /// eaten food still yields 5 bombs.
    /// </summary>
    public int MaxBombs = 5;
    public int CollectionMultiplier = 3;
    /// <summary>
    /// Each chip hit counts as this many clones plus the chip itself. With 4, every bomb adds 5 to
    /// predicted damage and multiplies the chip's collection value by 5.
    /// </summary>
    public int UnamibombChipAdditionalClones = 4;

    /// <summary>
    /// Sum of clone-weighted hits assigned to each target during the current StartMinigame run,
    /// cleared at its start; IsPredictedComplete compares it with the target's level.
    /// </summary>
    private Dictionary<IBasketMinigameTargetable, int> predictedDamage = new Dictionary<IBasketMinigameTargetable, int>();

    // The bomb animation
    public float bombFlySpeed = 15.4f;
    /// <summary>
    /// Fraction of the straight path where the arc's control point sits before it is pushed
    /// sideways; 0.65 places it 65% of the way to the target.
    /// </summary>
    public float bombMidpointPercent = 0.65f;
    public float bombWeightStrength = 2.65f;
    public float bombEasingStrength = 5;
    /// <summary>
    /// Sideways offset per unit of flight distance, so a 10-unit throw bends by 0.8 units.
    /// </summary>
    public float bombArcStrength = 0.08f;
    /// <summary>
    /// Seconds a detonated bomb stays hidden before it is recycled to the pool.
    /// </summary>
    public float bombHideDelay = .55f;

    /// <summary>
    /// Keeps track of which slots are being targeted by bombs before they hit.
    /// </summary>
    private HashSet<Slot> targetedSlots = new HashSet<Slot>();

    public static float CascadeAnimDewlay = .4f;

    /// <summary>
    /// checkExcept re-checks the session assistant, current session and board after every wait,
    /// because any of them can be gone by the time a yield resumes; each check passes a distinct
    /// spot number to the log. The session stays paused only while base.Activate runs and is
    /// unpaused before the bombs fly, so block collapse resumes.
    /// </summary>
    public override IEnumerator Activate()
    {
        if ((checkExcept(0))) yield break;

        // Wait until the board has fully settled before moving forward
        yield return StartCoroutine (Utils.WaitFor (() => MonoService<SessionAssistant>.HasInstance() && Board.Active.GetIsSettled()));

        if ((checkExcept(1))) yield break;

        MonoService<SessionAssistant>.Instance.CurrentSession.IsPaused = true; // DANGER:  This is how we stop block collapse
        // Bomb count is the session's eaten food capped at MaxBombs: 3 eaten gives 3 bombs and 9
        // gives 5.
        _eaten = Mathf.Min(MaxBombs, (TBSessionAssistant.Instance.CurrentSession as TBSession).eatenFood);

        yield return base.Activate();

        if ((checkExcept(2))) yield break;

        MonoService<SessionAssistant>.Instance.CurrentSession.IsPaused = false;
        yield return StartCoroutine(StartMinigame(_eaten));

        if ((checkExcept(3))) yield break;
    
        // After every bomb effect has finished, waits again for the board to settle so the caller
        // resumes on a stable board.
        yield return StartCoroutine (Utils.WaitFor (() => MonoService<SessionAssistant>.HasInstance() && Board.Active.GetIsSettled()));

        if ((checkExcept(4))) yield break;
    }

    /// <summary>
    /// Returns true and logs an error when the session assistant, its current session or the active
    /// board is missing. They are checked in that order, so only the first missing one is reported,
    /// and num identifies which point in Activate failed.
    /// </summary>
    private bool checkExcept ( int num )
    {
        if (MonoService<SessionAssistant>.Instance == null)
        {
            Debug.LogError ("PicnicBasketMinigame Activate() SessionAssistant.Instance==null  fabric #230 + spot=" + num);
            return true;
        }
        else if (MonoService<SessionAssistant>.Instance.CurrentSession == null)
        {
            Debug.LogError ("PicnicBasketMinigame Activate() SessionAssistant.Instance.CurrentSession==null  fabric #230 + spot=" + num);
            return true;
        }
        else if (Board.Active == null)
        {
            Debug.LogError ("PicnicBasketMinigame Activate() Board.Active == null  fabric #230 + spot=" + num);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Registers this instance in the static m.
    /// </summary>
    protected override void Awake()
    {
        m = this;
    }

    /// <summary>
    /// The SpawnEffect lookup waits until the character is available. The callback then caches the
    /// bomb prefab and subscribes OnUmamiBombUnParent, which is how StartMinigame learns that the
    /// character released its bomb. The grab sound plays immediately, not inside the callback.
    /// </summary>
    protected void OnEnable()
    {
        MonoService<CutSceneManager>.Instance.DoAfterCharacterAvailable (() =>
        {
            var SpawnEffect = TBSessionAssistant.Instance.CurrentCharacter.gameObject.GetComponentInChildren<SpawnEffect>();

            UmamiBombPrefab = SpawnEffect.prefab;

            SpawnEffect.onUnParent += OnUmamiBombUnParent;
        });

        AudioAssistant.Shot( "brecky_bomb_grab", 0.8f );
    }

    /// <summary>
    /// Unsubscribes the release handler only when a current character still exists; otherwise
    /// nothing is detached.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();
        if (TBSessionAssistant.Instance.CurrentCharacter)
        {
            var SpawnEffect = TBSessionAssistant.Instance.CurrentCharacter.gameObject.GetComponentInChildren<SpawnEffect>();
            SpawnEffect.onUnParent -= OnUmamiBombUnParent;
        }
    }

    private void OnUmamiBombUnParent(GameObject bomb)
    {
        thrownBomb = bomb;
    }

    /// <summary>
    /// Consumes the first entry of the shared PriorityTargets list in CutSceneManager's persistent
    /// data, so each successful call removes one coordinate. Returns false with a default position
    /// when the key is absent, holds another type, or the list is empty.
    /// </summary>
    private bool GetPriorityPosition(out int2 position)
    {
        position = new int2();
        
        if (!MonoService<CutSceneManager>.Instance.persistentData.TryGetValue("PriorityTargets", out var priorityTargetsObj))
            return false;

        if (!(priorityTargetsObj is List<int2> priorityTargets))
            return false;

        if (priorityTargets.Count == 0)
            return false;

        position = priorityTargets[0];
        priorityTargets.RemoveAt(0);
        return true;
    }

    /// <summary>
    /// If we have priority coordinates from tutorial flow, we aim for that first available basket, otherwise we pick a random one.
    /// </summary>
    /// <param name="basketTargets"></param>
    /// <returns></returns>
    private IBasketMinigameTargetable ChoosePriorityOrRandomBasket(List<IBasketMinigameTargetable> basketTargets)
    {
        // In the basket path of StartMinigame, this call consumes one priority entry and the slot
        // lookup after it consumes another, so one bomb can use two entries. With no priority
        // coordinate, or no scanned basket covering it, the random pick at the end is used.
        if(GetPriorityPosition(out var priorityPos))
        {
            // This is done for a specific set of tutorial steps : we need to find the basket at the priorityPosition to be the next target.
            for (int i = 0; i < basketTargets.Count; i++)
            {
                // The scan stops at the first entry that is not a BasketBlock and falls through to
                // the random pick.
                var basket = basketTargets[i] as BasketBlock;
                if (basket == null)
                    break;

                // Get the player defined target position and check for any matching slot
                var slotList = basket.slots;
                for (int s = 0; s < slotList.Count; s++)
                {
                    var slot = slotList[s];
                    if (slot.X == priorityPos.x && slot.Y == priorityPos.y)
                        return basketTargets[i];
                }
            }
        }

        // Return random if we don't need to aim at target first over random.
        return basketTargets[Board.Active.Generator.Range(0, basketTargets.Count)];
    }

    /// <summary>
    /// Acts only on a BasketBlock at level 1 or below that would itself absorb the target chip, as
    /// reported by Board.Active.BlockAbsorbers at the chip's position. It then swaps chosen for a
    /// random basket that can absorb the chip and is not one of those absorbers. With no such
    /// basket, chosen is unchanged. After a swap, the original basket is appended to basketTargets
    /// if missing, so it stays available for later picks.
    /// </summary>
    private void RedirectChosenBasketIfAboutToDie(ref IBasketMinigameTargetable chosen, Chip targetChip, ref List<IBasketMinigameTargetable> basketTargets)
    {
        var basket = chosen as BasketBlock;
        if (basket == null)
            return;
        
        if (chosen != null && basket.Level <= 1)
        {
            List<IBlock> absorbers = Board.Active.BlockAbsorbers(targetChip.X, targetChip.Y, targetChip);
            if (absorbers.Contains(basket))
            {
                List<IBasketMinigameTargetable> baskets = new List<IBasketMinigameTargetable>();
                for (int i = 0; i < basketTargets.Count; i++)
                {
                    var tmpBasket = basketTargets[i] as BasketBlock;
                    if (tmpBasket != null && absorbers.Contains(tmpBasket) == false && basketTargets[i].CanAbsorb(targetChip))
                    {
                        baskets.Add(basketTargets[i]);
                    }
                }

                if (baskets.Count > 0)
                {
                    if (basketTargets.Contains(chosen) == false)
                        basketTargets.Add(chosen);

                    chosen = baskets[Board.Active.Generator.Range(0, baskets.Count)];
                }
            }
        }
    }

    /// <summary>
    /// Builds a one-bend path. The control point sits bombMidpointPercent along the straight line
    /// and is pushed sideways by distance times bombArcStrength. From (0,0) to (10,0), the lerp
    /// gives (6.5,0) and the offset is 0.8. The perpendicular of (-10,0) is (0,-10), scaled to
    /// (0,-0.8) and subtracted, giving (6.5,0.8), so a rightward throw bows upward. The
    /// perpendicular has z set to zero.
    /// </summary>
    private IEnumerator BombFlyToTarget(Vector3 target, Transform bomb)
    {
        var initialPosition = bomb.position;
        Vector3 previousPosition = bomb.position;

        Vector3 midPoint = Vector3.Lerp(initialPosition, target, bombMidpointPercent);
        float arcStrength = Vector3.Distance(initialPosition, target) * bombArcStrength;

        Vector3 perpendicularLine = initialPosition - target;
        perpendicularLine = new Vector3(-perpendicularLine.y, perpendicularLine.x);
        perpendicularLine = perpendicularLine.normalized * arcStrength;
        midPoint -= perpendicularLine;

        // Draw the arc
        Debug.DrawLine(initialPosition, midPoint, Color.red, 30);
        // Debug lines show both legs of the path in the Scene view for 30 seconds.
        Debug.DrawLine(midPoint, target, Color.blue, 30);

        AudioAssistant.Shot( "brecky_bomb_launch", 0.7f );

        // Flight speed scales with the character's speed. The per-step callback turns the bomb's
        // up axis along its latest movement, holding z at the previous value so only x and y
        // direction counts.
        yield return bomb.gameObject.WeightedFlyTowardsAtSpeed(midPoint, target, bombFlySpeed * _tbchar.speed, bombWeightStrength, bombEasingStrength, () =>
        {
            var current = new Vector3(bomb.position.x, bomb.position.y, previousPosition.z);

            bomb.transform.up = current - previousPosition;
            previousPosition = bomb.position;
        }, true);
    }

    /// <summary>
    /// Applies the hit to the goal at targeting time, before the bomb flies. The chosen target
    /// collects the chip's collection value times clones plus one, so a value of 2 with 4 clones
    /// adds 10. This runs only for a slot with a chip and no block. Once the target is complete or
    /// predicted complete, it is removed from every list so later picks in the same pass skip it. A
    /// target in neither baskets nor chipTargets is logged.
    /// </summary>
    private void LogicalTargetChipAndResolve(IBasketMinigameTargetable chosen, Slot targetSlot, ref List<IBasketMinigameTargetable> basketTargets, ref List<IBasketMinigameTargetable> retryTargets, ref List<IBasketMinigameTargetable> baskets, ref List<IBasketMinigameTargetable> chipTargets)
    {
        if (chosen != null && !targetSlot.Block && targetSlot.Chip)
        {
            chosen.CollectTarget(targetSlot.Chip.CollectionValue * (UnamibombChipAdditionalClones + 1));
            if (chosen.IsCompleted() || IsPredictedComplete(chosen))
            {
                if (baskets.Contains(chosen))
                    baskets.Remove(chosen);
                else if (chipTargets.Contains(chosen))
                    chipTargets.Remove(chosen);
                else
                {
                    Debug.LogError ( " BasketBlock not present in the collection" );
                }

                if (basketTargets.Contains(chosen))
                    basketTargets.Remove(chosen);
                if (retryTargets.Contains(chosen))
                    retryTargets.Remove(chosen);
            }
        }
    }

    /// <summary>
    /// A target with no entry in predictedDamage is never predicted complete. Otherwise it is
    /// predicted complete when GetLevel() minus its predicted damage is zero or less; level 8 after
    /// two 5-point bombs gives -2.
    /// </summary>
    private bool IsPredictedComplete(IBasketMinigameTargetable target)
    {
        bool isPredictedComplete = false;
        if (predictedDamage.ContainsKey(target))
        {
            var levelAfterPeliminaryDamage = target.GetLevel() - predictedDamage[target];
            isPredictedComplete = levelAfterPeliminaryDamage <= 0;
        }

        return isPredictedComplete;
    }

    /// <summary>
    /// Takes a bomb from the pool, parented under this object at the launch point. Dividing the
    /// local scale by this object's lossy scale cancels the parent's scaling. The trail is cleared
    /// before it is enabled so a reused bomb does not draw a streak from its old position.
    /// </summary>
    private GameObject SpawnBombForThrowing(Vector3 currentBombPosition)
    {
        // Create a bomb to fly there
        var bombObject = ObjectPoolManagerExtension.Retrieve(transform, UmamiBombPrefab, currentBombPosition);

        bombObject.GetComponent<MeshRenderer>().material = umamiBombNoZMaterial;

        bombObject.transform.localScale =
            bombObject.transform.localScale.Divide(transform.lossyScale);

        var bombTrail = bombObject.GetComponent<TrailRenderer>();
        bombTrail.Clear();
        bombTrail.enabled = true;
        return bombObject;
    }

    /// <summary>
    /// Bomb has reached it's destination: time to spawn explosion, hide it and recycle it after some delay.
    /// </summary>
    /// <param name="bombObject"></param>
    /// <param name="slotTransform"></param>
    /// <returns></returns>
    private IEnumerator DetonateBomb(GameObject bombObject, Transform slotTransform)
    {
        AudioAssistant.Shot("brecky_bomb_impact", 0.95f);
        // Counted apart from the flight coroutine, because BombTargetChipAndResolve starts this
        // without waiting and may finish first; the counter stays above zero until the bomb is
        // recycled.
        _effectsInAction++;

        // Hide the bomb mesh, as soon will be recycled
        bombObject.GetComponent<MeshRenderer>().enabled = false;

        // Spawn explosion effect
        var explosionObject = ObjectPoolManagerExtension.Retrieve(slotTransform, explodePrefab);
        // The explosion effect is awaited before the hide delay starts, so recycling happens only
        // after both.
        yield return StartCoroutine(ChipAttribute.BlockForEffect(explosionObject));

        // Wait before recycling the bomb
        yield return new WaitForSeconds(bombHideDelay);
        // Recycle the bomb object
        bombObject.Recycle();
        _effectsInAction--;
    }

    /// <summary>
    /// Flies a bomb to targetSlot and applies the impact. A slot covered by a block is just
    /// crushed. Otherwise the chip is scored, then absorbed by the chosen basket, crushed toward a
    /// chip goal, or crushed plainly. A pending mix effect can add a powerup on top.
    /// </summary>
    private IEnumerator BombTargetChipAndResolve(Vector3 currentBombPosition, IBasketMinigameTargetable chosen, Slot targetSlot,
        List<IBasketMinigameTargetable> basketTargets, List<IBasketMinigameTargetable> baskets)
    {
        _effectsInAction++;
        var bombObject = SpawnBombForThrowing(currentBombPosition);
        var targetChip = targetSlot.Chip;
        if (targetChip && !targetSlot.Block)
        {
            // Protects the chip from being destroyed by the board while the bomb is in flight; it
            // is released right after impact.
            targetChip.MarkUndestroyable();
        }

        // Simulated flight
        yield return StartCoroutine(BombFlyToTarget(targetSlot.transform.position, bombObject.transform));
        // Explosion and hiding pipeline
        StartCoroutine(DetonateBomb(bombObject, targetSlot.transform));

        if (targetChip && !targetSlot.Block)
        {
            targetChip.MarkDestroyable();
            targetChip.RestoreMatchability();
        }

        // A slot still covered by a block is crushed directly, and scoring and the mix effect are
        // skipped for it.
        if (targetSlot && targetSlot.Block)
        {
            targetSlot.CrushSlot();
            OnBombHitBoard();
            _effectsInAction--;
            yield break;
        }

        // Awards the clearance base score, in the character's favorite color, for the hit slot.
        if(!targetSlot.Block)
            MonoService<ScoreAssistant>.Instance.SetChipScore(targetSlot, MonoService<ScoreAssistant>.Instance.ChipBaseScoreOnClearance,
                _tbchar.FavoriteColor);

        // Logical target and clear slot
        if (chosen != null && !targetSlot.Block)
        {
            var picnickBasket = chosen as BasketBlock;

            if (picnickBasket != null)
            {
                // If basket is at 1 health, we need to choose a different target before adding as it would be damaged and not deliver
                RedirectChosenBasketIfAboutToDie(ref chosen, targetChip, ref basketTargets);
                // Cast again because the redirect may have replaced chosen with another basket.
                picnickBasket = chosen as BasketBlock;

                // to see picnic basket animation when you use additional bomb on a baskets 
                if (chosen.Color != ChipColor.Multicolor && targetChip != null && targetChip.Color != chosen.Color)
                {
                    // A chip whose color differs from a single-color basket is crushed rather than
                    // absorbed.
                    targetSlot.CrushSlot();
                }
                else
                {
                    // For a matching chip or a multicolor basket, the basket absorbs the chip with
                    // UnamibombChipAdditionalClones extra clones.
                    picnickBasket.BasketBlockAbsorbChip(targetChip, true, UnamibombChipAdditionalClones);
                }
            }
            else
            {
                // For a non-basket goal, a matching chip gets its ChipCollector clone count set to
                // clones plus one before the slot is crushed; a non-matching chip is crushed
                // without that.
                if (targetChip)
                {
                    // We multiply the collection value of the chip to increment progress for chips that contribute more than one to Jam Session goal
                    if (chosen.Color == ChipColor.Multicolor || targetChip.Color == chosen.Color)
                    {
                        var chipCollector = targetChip.GetComponent<ChipCollector>();
                        if (chipCollector)
                        {
                            chipCollector.numOfClones = UnamibombChipAdditionalClones + 1;
                        }
                    }
                }

                targetSlot.CrushSlot();
            }
        }

        // Only the first resolving bomb to reach this point applies _mixEffect, since it is
        // cleared at the end of this block. The affected slots get the base score. For any value
        // other than "M5", a powerup of that kind is placed at the target chip's position and
        // crushed at once.
        if (!string.IsNullOrEmpty(_mixEffect))
        {
            var slots = GetSlotsToAffect(targetSlot, _mixEffect);

            MonoService<ScoreAssistant>.Instance.SetChipsScore(slots, MonoService<ScoreAssistant>.Instance.ChipBaseScoreOnClearance, _tbchar.FavoriteColor);

            if (_mixEffect != "M5")
            {
                //Consolidate combo powerups.
                var powerupChip = Board.Active.AddPowerup(targetChip.X, targetChip.Y, _mixEffect, targetChip.Color);
                powerupChip.IgnoreAbsorb = true;

                var picnickBasket = chosen as BasketBlock;
                if ( picnickBasket != null )
                {
                    // With a basket target, each attribute on the powerup skips score
                    // consolidation and offers every chip it destroys to the basket, which absorbs
                    // it only if CanAbsorb allows.
                    ChipAttribute[] chipAttributes = powerupChip.GetComponents<ChipAttribute>();
                    foreach (ChipAttribute chipAttribute in chipAttributes)
                    {
                        if (chipAttribute)
                        {
                            chipAttribute.ConsolidateScoreCallout = false;
                            chipAttribute.OnPreDestroyChipModification = (Chip chip) =>
                            {
                                if (chosen.CanAbsorb(chip))
                                {
                                    picnickBasket.BasketBlockAbsorbChip(chip);
                                }
                            };
                        }
                    }
                }

                powerupChip.Slot.CrushSlot(false, true);
            }

            _mixEffect = string.Empty;
        }
        else
        {
            // Without a mix effect, the chip is crushed here only once no basket remains in
            // baskets.
            if(baskets.Count < 1 && targetChip)
                targetChip.Slot.CrushSlot();
        }

        OnBombHitBoard();
        _effectsInAction--;
    }

    /// <summary>
    /// Runs the first-impact callback once and clears it, so the camera shakes on the first hit
    /// only.
    /// </summary>
    private void OnBombHitBoard()
    {
        if (_onFirstBombExplode != null)
        {
            _onFirstBombExplode();
            _onFirstBombExplode = null;
        }
    }

    /// <summary>
    /// Picks all numActivations targets in one pass, launching each bomb as soon as its slot is
    /// chosen, then waits for every effect to finish. targetedSlots and predictedDamage are cleared
    /// first, so they cover only this run.
    /// </summary>
    private IEnumerator StartMinigame(int numActivations)
    {
        targetedSlots.Clear();

        // Register a callback to know when the first Umami Bomb hits the board
        _onFirstBombExplode = () => { ShakeCamera(numActivations); };

        // We reset damage rules scan each time before Picnic Activates.
        ResetSlotDamageRules();

        // Setup basket targets
        List<Slot> slotList = Board.Active.GetSlots(false, false, false, true).ToList();
        // basketTargets, chipTargets and baskets start with the same baskets but shrink under
        // different rules. chipTargets loses a basket that has no matching chip left.
        // basketTargets is used once chipTargets is empty. All three lose a basket that is
        // complete or predicted complete.
        List<IBasketMinigameTargetable> basketTargets = new List<IBasketMinigameTargetable>();
        List<IBasketMinigameTargetable> chipTargets = new List<IBasketMinigameTargetable>();
        // Chip-type board goals with a positive count; these are served before any basket.
        List<IBasketMinigameTargetable> rainbotTargets = new List<IBasketMinigameTargetable>();
        List<IBasketMinigameTargetable> baskets = new List<IBasketMinigameTargetable>();
        predictedDamage.Clear();

        // Pull chip targets
        foreach (var target in Board.Active.Data.Targets)
        {
            if (target == null)
                continue;

            if (!BoardData.IsTargetAChip(target) || target.Count <= 0)
                continue;

            var t = (IBasketMinigameTargetable)target;
            rainbotTargets.Add(t);
        }

        var parsedBaskets = new List<BasketBlock>();
        for (var i = 0; i < slotList.Count; i++)
        {
            var slot = slotList[i];
            // Only exact BasketBlock instances pass, since the type is compared directly rather
            // than with is.
            if (!slot || !slot.Block || slot.Block.GetType() != typeof(BasketBlock))
            {
                continue;
            }

            var picnickBasket = slot.Block as BasketBlock;
            
            // A basket covers several slots, so it is added only once. Baskets not enabled in
            // sequence or already IsDestroying are skipped.
            if (picnickBasket.EnabledInSequence == false || picnickBasket.IsDestroying || parsedBaskets.Contains(picnickBasket))
            {
                continue;
            }

            parsedBaskets.Add(picnickBasket);
            var basketCastedAsTargetable = (IBasketMinigameTargetable) picnickBasket;
            basketTargets.Add(basketCastedAsTargetable);
            baskets.Add(basketCastedAsTargetable);
            chipTargets.Add(basketCastedAsTargetable);
        }

        // Wait until the character has released the bomb
        while (thrownBomb == null)
        {
            // Polls every frame until the release callback fills thrownBomb.
            yield return 0;
        }

        // The released bomb only marks the launch point. It is recycled, and every thrown bomb is
        // a fresh pooled copy.
        var currentBombPosition = thrownBomb.transform.position;
        thrownBomb.Recycle();
        thrownBomb = null;

        // Only the two --activations cases below retry a pass without spending a bomb. Every other
        // continue, and any pass whose target slot stays null, uses one up.
        for (var activations = 0; activations < numActivations; activations++)
        {
            List<Slot> targetList = null;
            IBasketMinigameTargetable chosen = null;

            // True once no basket is left to specifically target chips, while distinct baskets remain
            var allDistinctBasketsHavePredictedTargetsExcludingNormalChipTargets = chipTargets.Count == 0 && basketTargets.Count > 0;
            // Requires an unfinished basket plus at least one list to choose a basket from.
            var basketsAvailableToHaveChipsTargeted = baskets.Count > 0 && (chipTargets.Count > 0 || basketTargets.Count > 0);
            var rainbowTargetsAvailable = rainbotTargets.Count > 0;
            
            if (rainbowTargetsAvailable)
            {
                // A priority coordinate holding a food chip is targeted directly. The goal is the
                // chip goal of that chip's color, or a random one when none matches.
                if (GetPriorityPosition(out var priorityPos) && (IsFoodSlot( Board.Active[priorityPos] )))
                {
                    targetList = new List<Slot> {Board.Active[priorityPos]};
                    int targetIndex = rainbotTargets.FindIndex(t => t.Color == Board.Active[priorityPos].Chip.Color);
                    if (targetIndex >= 0)
                    {
                        chosen = rainbotTargets[targetIndex];
                    }
                    else
                    {
                        chosen = Utils.GetRandom(rainbotTargets, Board.Active.Generator);
                    }
                }
                else
                {
                    chosen = Utils.GetRandom(rainbotTargets, Board.Active.Generator);
                    // Otherwise a random chip goal is chosen and searched with toFavorite, so any
                    // uncovered food slot is accepted when no matching chip exists.
                    targetList = FindCandidates(slotList, chosen, toFavorite: true).ToList();
                }
            }
            else if (basketsAvailableToHaveChipsTargeted)
            {
                /*
                 * Once allDistinctBasketsHavePredictedTargetsExcludingNormalChipTargets is true, candidates of any color
                 * are accepted when no matching chip is left for the chosen basket.
                 */
                chosen = ChoosePriorityOrRandomBasket(allDistinctBasketsHavePredictedTargetsExcludingNormalChipTargets ? basketTargets : chipTargets);

                if (chosen == null)
                {
                    // No basket could be chosen
                    continue;
                }

                if (GetPriorityPosition(out var priorityPos) && (IsFoodSlot( Board.Active[priorityPos] )))
                {
                    targetList = new List<Slot> {Board.Active[priorityPos]};
                }
                else
                {
                    // List out all chips that we can target for the chosen basket
                    targetList = FindCandidates(slotList, chosen, toFavorite: allDistinctBasketsHavePredictedTargetsExcludingNormalChipTargets)
                        .ToList();
                    // With no candidate, the basket is dropped from chipTargets, or from
                    // basketTargets in fallback mode, and the loop counter is wound back. Each
                    // retry shrinks one of those lists, so the retries end.
                    if (!targetList.Any())
                    {
                        if (chipTargets.Contains(chosen))
                        {
                            chipTargets.Remove(chosen);
                            --activations; // will try again for this picnick basket as there was no chips to bomb for it
                        }
                        else if (allDistinctBasketsHavePredictedTargetsExcludingNormalChipTargets && 
                                 basketTargets.Contains(chosen))
                        {
                            basketTargets.Remove(chosen);
                            --activations; // will try again for this picnick basket as there was no chips to bomb for it
                        }
                        continue;
                    }
                }
            }
            else
            {
                // Pick random chip, because all picnic baskets are stuffed
                targetList = slotList.FindAll(IsNonCoveredFoodSlot);
            }

            // Any branch that ended with no slot falls back to every food slot, covered ones
            // included.
            if (targetList == null || !targetList.Any())
            {
                targetList = slotList.FindAll(IsFoodSlot);
            }

            // Making sure we are not over targeting the same slots
            for (var i = targetList.Count - 1; i >= 0; i--)
            {
                // Drops slots already hit earlier in this run, walking backward so removals do not
                // shift indices that are still unvisited.
                if (targetList[i] == null || targetedSlots.Contains(targetList[i]))
                {
                    targetList.RemoveAt(i);
                }
            }

            Slot targetSlot = null;

            // When every food slot is taken, bombs go to slots covered by Ice or Block blocks
            // instead; this fallback list is not filtered against targetedSlots.
            if (!targetList.Any() || targetList.All(s => targetedSlots.Contains(s)))
            {
                targetList = slotList.FindAll(slot => slot.Block && (slot.Block is Ice || slot.Block is Block));
            }

            if (targetList.Any())
            {
                Slot selectedSlot;
                // Orders by the minigame's standard ranking, using the food-specific one while
                // baskets can still take chips. Ties are broken with a random key from the board's
                // generator.
                if (basketsAvailableToHaveChipsTargeted)
                {   
                    selectedSlot = targetList
                        .OrderBy(s => IMinigame.StandardFoodOrderForMinigameChip(s))
                        .ThenBy(slot => Board.Active.Generator.Range(0,10000)).First();
                }
                else
                {
                    selectedSlot = targetList
                        .OrderBy(s => IMinigame.StandardOrderForMinigameChip(s))
                        .ThenBy(slot => Board.Active.Generator.Range(0,10000)).First(); 
                }

                targetSlot = selectedSlot;
                targetedSlots.Add(selectedSlot);
            }

            if (targetSlot)
            {
                if (!targetSlot.Block)
                {
                    // Damage is predicted only for an uncovered slot, because a covered slot is
                    // just crushed on impact and feeds no goal.
                    PredictTargetDamage(chosen);
                }

                targetedSlots.Add(targetSlot);
                // The logical resolution runs before the bomb is launched, so the next pass
                // already sees the updated lists. The bomb coroutine is not awaited, so all bombs
                // fly at once.
                LogicalTargetChipAndResolve(chosen, targetSlot, ref chipTargets, ref basketTargets, ref baskets, ref rainbotTargets);
                StartCoroutine(BombTargetChipAndResolve(currentBombPosition, chosen, targetSlot, allDistinctBasketsHavePredictedTargetsExcludingNormalChipTargets ? basketTargets : chipTargets, baskets));
            }
        }

        // Waits for every flight and explosion coroutine counted in _effectsInAction.
        while (_effectsInAction > 0)
        {
            yield return null;
        }
    }

    public void ShakeCamera(int numOfBombs)
    {
        CameraPresets preset = CameraPresets.Small;

        // 1–2 bombs give Small, 3–5 Medium, 6–8 Large and 9 or more Norvedex. With MaxBombs 5 the
        // shake is at most Medium.
        if (numOfBombs <= 2)
        {
            preset = CameraPresets.Small;
        }
        else if (numOfBombs <= 5)
        {
            preset = CameraPresets.Medium;
        }
        else if (numOfBombs <= 8)
        {
            preset = CameraPresets.Large;
        }
        else
        {
            preset = CameraPresets.Norvedex;
        }

        // The message is the preset name, an underscore, then SpecialActivationEffectName; 4 bombs
        // send "Medium_" followed by that name.
        SharedCore.Messenger.Broadcast(CameraHelper.OnCameraShake, preset.ToString() + "_" + SpecialActivationEffectName);
    }

    /// <summary>
    /// Adds clones plus one per bomb, 5 with the default of 4, starting from zero for a new target.
    /// A null target, as when no goal was chosen, records nothing.
    /// </summary>
    private void PredictTargetDamage(IBasketMinigameTargetable target)
    {
        if (target != null)
        {
            if (!predictedDamage.ContainsKey(target))
                predictedDamage[target] = 0;

            predictedDamage[target] += UnamibombChipAdditionalClones + 1;
        }
    }

    /// <summary>
    /// A food slot holds a destroyable chip and has either no block or a block whose
    /// AllowsChipInSlot is true.
    /// </summary>
    private bool IsFoodSlot(Slot s) => s && s.Chip && s.Chip.destroyable && (!s.Block || s.Block.AllowsChipInSlot);

    /// <summary>
    /// Same as IsFoodSlot, but the slot must have no block at all.
    /// </summary>
    private bool IsNonCoveredFoodSlot(Slot s)
    {
        return IsFoodSlot(s) && s.Block == null;
    }

    /// <summary>
    /// Narrows to food slots whose chip the target can absorb, that are not yet targeted, and whose
    /// chip has Normal or Special power. Uncovered slots are preferred, and covered ones are used
    /// only when no uncovered one exists. With toFavorite, an empty result widens to every
    /// uncovered food slot of any color, which StartMinigame later filters against targetedSlots. A
    /// null target yields null unless toFavorite widens it.
    /// </summary>
    private IEnumerable<Slot> FindCandidates(List<Slot> slots, IBasketMinigameTargetable targetBasket, bool toFavorite)
    {
        // Find possible slots to target (same color as bomb and not targeted in the past)
        var allColorMatchingSlots = targetBasket == null ? null : slots.FindAll(s => IsFoodSlot(s) && targetBasket.CanAbsorb(s.Chip) && !targetedSlots.Contains(s) && (s.Chip.PowerId == ChipPowers.Normal || s.Chip.PowerId == ChipPowers.Special));

        IEnumerable<Slot> sameColorUncoveredCandidates = null;
        if (allColorMatchingSlots != null)
        {
            sameColorUncoveredCandidates = allColorMatchingSlots.Where(s => IsNonCoveredFoodSlot(s));
        }

        if (sameColorUncoveredCandidates == null || !sameColorUncoveredCandidates.Any())
        {
            sameColorUncoveredCandidates = allColorMatchingSlots;
        }

        if (toFavorite)
        {
            // No matching candidates: take any uncovered food slot
            if (sameColorUncoveredCandidates == null || !sameColorUncoveredCandidates.Any())
            {
                sameColorUncoveredCandidates = slots.FindAll(s => IsNonCoveredFoodSlot(s));
            }

            return sameColorUncoveredCandidates;
        }

        return sameColorUncoveredCandidates;
    }
}
