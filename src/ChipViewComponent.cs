/*
 * Moves a chip's visual along a queue of waypoints in Points toward its slot, then bounces it in
 * place, and broadcasts messages when moving or falling starts and stops. Each Update runs the
 * impulse check first. It then calls JamThisChipIntoItsSlot, which picks a fall mode from the
 * static FallingType. The acceleration mode consumes Points, counts the waypoints it reaches in
 * _pointsAccrued and, once the queue is empty, starts DoBounce. Neighbouring chips read each
 * other's Speed and _speedCalculatedThisFrame, which Update sets and LateUpdate clears, so a
 * falling column keeps pace. The class also clones and hides its visual, and OnRecycle resets this
 * state for pooling.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using SharedCore;

public class ChipViewComponent : PooledComponentInterface
{
	public enum EFallingType
	{
		Simple,
		Exact,
		Acceleration
	}

	/// <summary>
	/// Each message name is the class's full type name plus a suffix, so listeners must subscribe
	/// through these same properties; the payload is the Chip.
	/// </summary>
	public static class ChipViewEvents
	{
		public static string OnChipViewStoppedMoving
		{
			get
			{
				return typeof(ChipViewComponent) + ".OnChipViewStoppedMoving";
			}
		}

		public static string OnChipViewStartedMoving
		{
			get
			{
				return typeof(ChipViewComponent) + ".OnChipViewStartedMoving";
			}
		}

		public static string OnChipViewStoppedFalling
		{
			get
			{
				return typeof(ChipViewComponent) + ".OnChipViewStoppedFalling";
			}
		}

		public static string OnChipViewStartedFalling
		{
			get
			{
				return typeof(ChipViewComponent) + ".OnChipViewStartedFalling";
			}
		}
	}

	public bool WatchMe; 

	public bool ViewNotReadyToFall;

	/// <summary>
	/// Called after each waypoint is reached in the acceleration fall; returning false clears the
	/// remaining Points and ends that frame's movement early.
	/// </summary>
	public Func<bool> SlotArrivalCallback;

	private Coroutine _bounceCoroutine;

	private bool _bounceFinished;

	public const float ImpulseMixStrength = 3f;

	private const float AdditionalLinearImpulseSpeed = 2.5f;

	private const float ConstantImpulseSpeed = 0f;

	public AnimationClip fadeInClip;

	public AnimationClip idleClip;

	public AnimationClip bounceClip;

	public AnimationClip minimizeClip;

	public AnimationClip highlightClip;

	public AnimationClip flashingClip;

	public Animator anim;

	private AnimatorOverrideController overrideController;

	protected Chip _chip;

	public Vector3 Goal;

	protected Vector3 impulse;

	public ChipColor chipColor;

	public float LastFellTime { get; protected set; }

	/// <summary>
	/// Set once the chip has travelled past _totalDistanceTraveledSlotExit, so OnChipExitSlot is
	/// broadcast at most once until OnRecycle clears the flag.
	/// </summary>
	private bool _manualyUnmasked;

	private float _totalSlotDistanceTraveled;

	public string chipType;

	private bool _moving;

	private bool _speedCalculatedThisFrame;

	private bool _falling;

	/// <summary>
	/// Number of waypoints reached in the current fall; DoBounce turns it into bounce height and
	/// bounce count and resets it afterwards.
	/// </summary>
	private int _pointsAccrued;

	public List<Vector3> Points = new List<Vector3>();

	public float TotalDistanceTraveled;

	public static bool DoBounceAnimation;

	[NonSerialized]
	public float Amplitude = 0.0625f;

	[NonSerialized]
	public float BounceDuration = 0.0625f;

	public int MaximumFallDistanceToAffectBounce = 8;

	private GameObject cachedClone;

	private List<TextMeshPro> disabledTextMeshPros = new List<TextMeshPro>();

	private List<Renderer> disabledRenderers = new List<Renderer>();
	/// <summary>
	/// Shared by all chips: a new bounce sound needs more than ten frames since the last one,
	/// however many chips land together.
	/// </summary>
	private static int lastBounceSoundFrame = -1;

	[NonSerialized]
	[Config("Chip falling behavior. Acceleration, etc.")]
	public static EFallingType FallingType = EFallingType.Acceleration;

	/// <summary>
	/// Counts down in IgnoreOrUpdateImpulses; while it is positive, DoBounce skips the bounce and
	/// only clears Moving.
	/// </summary>
	private float impulsePreventBounceTimer;

	/// <summary>
	/// Distance the chip must cover from its entry point before OnChipExitSlot fires; FallIntoSlot
	/// sets it to the entry offset's length.
	/// </summary>
	private float _totalDistanceTraveledSlotExit = 0.5f;

	private List<ImpulseDetails> impulses = new List<ImpulseDetails>();

	private Vector3 previousImpulseTotal = Vector3.zero;

	private Vector3 currentImpulseTotal = Vector3.zero;

	public float Speed;

	public float RoughTimeToReachDestination
	{
		get
		{
			if (!MovingOrAboutToStart || Points.Count == 0)
			{
				return 0f;
			}
			// Distance to the last waypoint divided by the mean of the current Speed and
			// VelocityLimit; for example, 4 units at Speed 2 with a limit of 6 gives 4 / 4 = 1.
			return (Vector3.Distance((this).transform.position, Points[Points.Count - 1]) / ((Speed + (float)SROptions.Current.VelocityLimit) / 2f));
		}
	}

	public ChipColor Color
	{
		get
		{
			return chipColor;
		}
	}

	public string ChipType
	{
		get
		{
			return chipType;
		}
	}

	public bool MovingOrAboutToStart
	{
		get
		{
			// Queued waypoints count as about to move even before the next Update sets Moving.
			return Moving || Points.Any();
		}
	}

	public bool Moving
	{
		get
		{
			return _moving;
		}
		private set
		{
			// Broadcasts only on a real change; setting the same value again updates the field
			// silently.
			if(_moving == true && value == false){
				this._moving = value;
				Messenger.Broadcast<Chip>(ChipViewEvents.OnChipViewStoppedMoving,this._chip);
			} else if(_moving == false && value == true){
				this._moving = value;
				Messenger.Broadcast<Chip>(ChipViewEvents.OnChipViewStartedMoving,this._chip);
			} else {
				this._moving = value;
			}
		}
	}

	public bool FallingOrAboutToStart
	{
		get
		{
			return Falling || Points.Any();
		}
	}

	public bool Falling
	{
		get
		{
			return _falling;
		}

        private set
		{
			if(_falling == true && value == false){
				this._falling = value;
				Messenger.Broadcast<Chip>(ChipViewEvents.OnChipViewStoppedFalling,this._chip);
			} else if(_falling == false && value == true){
				this._falling = value;
				Messenger.Broadcast<Chip>(ChipViewEvents.OnChipViewStartedFalling,this._chip);
			} else {
				this._falling = value;
			}
		}
	}

	public void Awake()
	{
		
		// Maps the animator's state names to this chip's clips; ReplaceClips applies them through
		// overrideController only when an Animator is found.
		var animClips = new Dictionary<String,AnimationClip> (){
			{"FadeIn",fadeInClip},
			{"Idle",idleClip},
			{"Bounce",bounceClip},
			{"Minimize",minimizeClip},
			{"Highlight",highlightClip},
			{"Flashing",flashingClip}
		};

		anim = GetComponent<Animator>();
		if(anim){
			anim.ReplaceClips(animClips, ref overrideController);
		}
	}

	public void Initialize()
	{
		// On a fresh component, Update and FallIntoSlot do nothing until this has set _chip.
		_chip = GetComponent<Chip>();
		chipType = _chip.chipType;
		chipColor = _chip.Color;
	}

	public void FallIntoSlot()
	{
		if(!(_chip)){
			// Chip might have been destroyed before the frame to call this could happen
			return;
		}

		_chip.TimeFallingBegan = Time.time;

		// Shifts the start position by the slot offset, scaled by the board, toward the side given
		// by the slot's gravity direction (mirrored for x), so the chip enters from outside its
		// slot; the shifted position becomes the first waypoint.
		Vector3 entryOffset = new Vector3(Utils.SideOffsetX(Utils.MirrorSide(_chip.Slot.GravityDirection)) * Slot.Offset.x, Utils.SideOffsetY(_chip.Slot.GravityDirection) * Slot.Offset.y, 0f) * Board.Active.Scale;

		(this).transform.position = (this).transform.position + entryOffset;
		Points.Add((this).transform.position);

		// The exit threshold equals this offset's length, so OnChipExitSlot fires once the chip
		// has covered the entry distance.
		_totalDistanceTraveledSlotExit = entryOffset.magnitude;

		// Starts at the speed of the neighbouring chip found by FallProcessor when that chip is
		// already moving, so the two chips enter in step.
		Slot nextNeighborSlotWithChip = FallProcessor.GetNextNeighborSlotWithChip(_chip.Slot);
		if (nextNeighborSlotWithChip && nextNeighborSlotWithChip.Chip && nextNeighborSlotWithChip.Chip.View.Speed > 0f)
		{
			Speed = nextNeighborSlotWithChip.Chip.View.Speed;
		}
	}

	private void OnDestroy()
	{
		if(cachedClone != null){
			Destroy(cachedClone);
		}
	}

	private void OnEnable()
	{
		_pointsAccrued = 0;
	}

	private void OnDisable()
	{
		_bounceCoroutine = null;
	}

	private void AccelerationFallAnimation()
	{
		// Cleared first so that a chip with no waypoints is ready to fall; it is set back to true
		// below while a path remains.
		ViewNotReadyToFall = false;

		if (Points.Count > 0)
		{
			Moving = true;
			Falling = true;
			ViewNotReadyToFall = true;
			LastFellTime = Time.time;

			if (Points.Count == 1)
			{
				// With one waypoint left, that waypoint is retargeted to the parent's current
				// position so the chip ends on its parent.
				Points[0] = base.transform.parent.position;
			}

			// This frame's distance is v·t + a·t²/2, with t the smoothed frame time, scaled by the
			// fall speed multiplier and the board scale; the loop spends it across as many
			// waypoints as it covers.
			float distanceLeftToTravel = Time.smoothDeltaTime * (Speed + Time.smoothDeltaTime * (float)SROptions.Current.Acceleration / 2f) * SROptions.Current.ChipFallSpeedMultiplier * Board.Active.Scale;
			TotalDistanceTraveled += distanceLeftToTravel;

			while (distanceLeftToTravel > 0f && Points.Count > 0)
			{
				float distance = Vector3.Distance((this).transform.position, Points[0]);
				if (distance >= distanceLeftToTravel)
				{
					distance = distanceLeftToTravel;
				}

				
				Vector3 direction = (Points[0] - base.transform.position).normalized;
				// Lengthens diagonal steps. The step is divided by the largest absolute direction
				// component, floored at 0.5, so a straight move keeps its length. A move in
				// direction (0.6, 0.8) goes 1.25 times as far, and the factor never exceeds 2.
				float speedMultiplier = 1f / Mathf.Max(0.5f, Mathf.Max(Mathf.Abs(direction.x), Mathf.Abs(direction.y)));
				base.transform.position = Vector3.MoveTowards(base.transform.position, Points[0], distance * speedMultiplier);

				// The budget shrinks by the unscaled distance, so the multiplier above does not
				// cut the rest of the frame's travel.
				distanceLeftToTravel -= distance;
				_totalSlotDistanceTraveled += distance;
				if (!_manualyUnmasked && _totalSlotDistanceTraveled > _totalDistanceTraveledSlotExit)
				{
					Messenger.Broadcast<Chip>(Board.OnChipExitSlot, _chip);
					_manualyUnmasked = true;
				}

				// Exact equality holds because MoveTowards returns the target itself when the step
				// reaches it.
				if (base.transform.position == Points[0])
				{
					_pointsAccrued++;
					Points.RemoveAt(0);
					
					if (SlotArrivalCallback != null && !SlotArrivalCallback())
					{
						Points.Clear();
						return;
					}
					
					Messenger.Broadcast<Chip>(Board.OnChipReachSlot, _chip);
				}
			}
			
			Speed += (float)SROptions.Current.Acceleration * Time.smoothDeltaTime;

			Slot nextNeighborSlotWithChip = FallProcessor.GetNextNeighborSlotWithChip(_chip.Slot);
			if (nextNeighborSlotWithChip && nextNeighborSlotWithChip.Chip && nextNeighborSlotWithChip.Chip.View.Speed > 0f)
			{
				// Takes the moving neighbour's speed in place of its own. If that neighbour has
				// not run Update yet this frame (_speedCalculatedThisFrame is false), this frame's
				// acceleration is added to match the increase the neighbour will apply later.
				Speed = nextNeighborSlotWithChip.Chip.View.Speed + (nextNeighborSlotWithChip.Chip.View._speedCalculatedThisFrame ? 0f : ((float)SROptions.Current.Acceleration * Time.smoothDeltaTime));
			}

			// The cap applies after neighbour matching, so adopted speeds are limited too.
			if (Speed > (float)SROptions.Current.VelocityLimit)
			{
				Speed = SROptions.Current.VelocityLimit;
			}

			if (!Points.Any())
			{
				// Once the queue is used up, the chip snaps to its parent; Speed stays positive,
				// so the next Update takes the landing branch below.
				base.transform.position = base.transform.parent.position;
				ViewNotReadyToFall = false;
			}
		}
		else if (Speed > 0f)
		{
			// Landing branch, reached in the frame after the last waypoint: it stops falling and
			// takes a new movement id, and Moving stays true until DoBounce clears it.
			Falling = false;
			Speed = 0f;
			_chip.movementID = MonoService<SessionAssistant>.Instance.CurrentSession.GetMovementId();

			Slot nextNeighborSlotWithChip = FallProcessor.GetNextNeighborSlotWithChip(_chip.Slot);
			// Takes the neighbour's waypoint count if it is larger, so this chip bounces at least
			// as much as the chip next to it.
			if (nextNeighborSlotWithChip && nextNeighborSlotWithChip.Chip && nextNeighborSlotWithChip.Chip.View._pointsAccrued > _pointsAccrued)
			{
				_pointsAccrued = nextNeighborSlotWithChip.Chip.View._pointsAccrued;
			}           
            
            // Only one bounce runs at a time; _bounceCoroutine is cleared when DoBounce finishes
            // or is stopped.
            if (_bounceCoroutine == null)
            {
                StartBounce();
            }
        }
	}

	public void OffsetLayer(int amount)
	{
		// Shifts the sorting order of every child Renderer by amount; a negative amount moves them
		// back.
		List<Renderer> list = new List<Renderer>(base.GetComponentsInChildren<Renderer>());
		foreach (Renderer item in list)
		{
			item.sortingOrder += amount;
		}
	}

	private void JamThisChipIntoItsSlot()
	{
		// Acceleration follows the waypoint path, Exact snaps to the parent at once, and Simple
		// moves straight toward the parent at 4 units per second without visiting the waypoints.
		if (FallingType == EFallingType.Acceleration)
		{
			AccelerationFallAnimation();
		}
		else if (FallingType == EFallingType.Exact)
		{
			(this).transform.position = this.transform.parent.position;
		}
		else if (FallingType == EFallingType.Simple)
		{
			(this).transform.position = Vector3.MoveTowards(this.transform.position, this.transform.parent.position, Time.deltaTime * 4f);
		}
		// The exact and simple falls go straight to the slot: there the path's points are reached, and, as after the
		// acceleration fall, the chip is not ready to fall on while points are left.
		if (FallingType != EFallingType.Acceleration)
		{
			if (transform.position == transform.parent.position)
				Points.Clear();
			ViewNotReadyToFall = Points.Count > 0;
		}
	}

	private void StartBounce()
	{
		_bounceFinished = false;
		// StartCoroutine runs DoBounce up to its first yield before returning. If DoBounce has
		// already finished, its own cleanup has run, so the handle is not stored. Storing it would
		// leave a finished coroutine in _bounceCoroutine and block every later bounce.
		Coroutine bounce = StartCoroutine(DoBounce());
		if (!_bounceFinished)
		{
			_bounceCoroutine = bounce;
		}
	}

	public void StopMovementAndSnapToSlot()
	{
		// Cancels any fall and bounce at once; Moving and Falling keep their values, so no stop
		// messages are sent.
		Points.Clear();
		(this).transform.position = base.transform.parent.position;
		_pointsAccrued = 0;
		if (_bounceCoroutine != null)
		{
			StopCoroutine(_bounceCoroutine);
			_bounceCoroutine = null;
		}
	}

	private IEnumerator DoBounce()
	{
		// Right after an off-slot bounce (the timer is set below), the landing counts as a settle:
		// there is no bounce, and Moving is cleared.
		if(impulsePreventBounceTimer > 0)
		{
			Moving = false;
			_bounceFinished = true;
			yield break;
		}

		float startY = (this).transform.position.y;
		// Odd counts above 1 drop to the even number below, and the result is capped at
		// MaximumFallDistanceToAffectBounce; with the default of 8, 5 becomes 4, 11 becomes 8, and
		// 1 stays 1.
		_pointsAccrued = Mathf.Min(MaximumFallDistanceToAffectBounce, (_pointsAccrued != 1 && _pointsAccrued % 2 == 1) ? _pointsAccrued - 1 : _pointsAccrued);
		if (DoBounceAnimation)
		{
			anim.SetTrigger("Bounce");
		}
		DoChipBounceSound(_pointsAccrued);
		// Each pass is one bounce of height Amplitude × n × board scale. It lasts BounceDuration ×
		// n seconds, because time advances by deltaTime / n. Then n steps 4 → 2 → 1 → stop, so 8
		// gives five bounces and 1 gives one. New waypoints end the bounce at once.
		while (!Points.Any() && _pointsAccrued > 0)
		{
			float time = 0f;
			while (time < BounceDuration && !Points.Any())
			{
				time += Time.deltaTime / (float)_pointsAccrued;
				float timePercent = Math.Min(time / BounceDuration, 1f);
				float y = Mathf.Sin(timePercent * (float)Math.PI) * Amplitude * (float)_pointsAccrued * Board.Active.Scale;
				(this).transform.position = new Vector3(base.transform.position.x, startY + y, base.transform.position.z);
				yield return 0;
			}
			_pointsAccrued = ((_pointsAccrued == 2) ? 1 : (_pointsAccrued - 2));
		}

		// If the chip ended off its slot, a waypoint to the parent is queued so the fall code
		// brings it back, and the timer makes that short landing skip a second bounce.
		if ((this).transform.position != this.transform.parent.position)
		{
			impulsePreventBounceTimer = 0.25f;

            if (!Points.Any())
            {
                Points.Add(this.transform.parent.position);
            }
		}
		else
		{
			Moving = false;
		}
        _pointsAccrued = 0;
		_bounceCoroutine = null;
		_bounceFinished = true;
	}

	private void DoChipBounceSound(int blocksFell)
	{
		if (Time.frameCount > lastBounceSoundFrame + 10)
		{
			// Volume is 0.15 per block, clamped to 0.2–0.5: one block gives 0.2, two give 0.3, and
			// four or more give 0.5.
			float volume = (float)blocksFell * 0.15f;
			volume = Mathf.Clamp(volume, 0.2f, 0.5f);

			lastBounceSoundFrame = Time.frameCount;
			AudioAssistant.Shot("piece_fall", volume);
		}
	}

	private bool IgnoreOrUpdateImpulses()
	{
		// The bounce-suppression timer counts down every frame before any other check; modes other
		// than Acceleration ignore impulses and always allow the fall step.
		if (impulsePreventBounceTimer > 0)
			impulsePreventBounceTimer -= Time.smoothDeltaTime;

		if (FallingType != EFallingType.Acceleration)
		{
			return true;
		}

		

		return UpdateImpulseEffect();
	}

	protected virtual void Update()
	{
		if (!(_chip))
		{
			return;
		}
		// Marks this chip's speed as updated for this frame; neighbours read the flag until
		// LateUpdate clears it.
		_speedCalculatedThisFrame = true;
		
		// No fall step runs while impulses hold the chip, while the chip is being destroyed, or
		// while gravity is disabled globally.
		if (IgnoreOrUpdateImpulses() && !_chip.Destroying && Slot.IsGravityEnabledGlobal)
		{
			JamThisChipIntoItsSlot();
		}
	}

	protected virtual void LateUpdate()
	{
		_speedCalculatedThisFrame = false;
	}

	public void CloneMovement(ChipViewComponent view)
	{
		// Copies the list so the two chips no longer share waypoints.
		Points = view.Points.ToList();
		Speed = view.Speed;
		_pointsAccrued = view._pointsAccrued;

		// If the source had already landed but had not finished bouncing (speed 0 with waypoints
		// counted), this copy bounces as well.
		if (Speed == 0f && _pointsAccrued > 0 && _bounceCoroutine == null)
		{
			StartBounce();
		}
	}

	public IEnumerator FlyTowards(Vector3 target, bool flyPastCamera, float speed = 1f)
	{
		if (!flyPastCamera)
		{
			yield return StartCoroutine((this.gameObject).FlyTowardsAtSpeed(target, speed));
		}
		else
		{
			// Flies through a point 16.4 units in front of the camera along z, at the given speed
			// times a random factor between 15 and 28.
			Vector3 cameraPosition = ControlAssistant.controlCamera.transform.position;
			cameraPosition.z += 16.4f;
			yield return StartCoroutine((this.gameObject).WeightedFlyTowardsAtSpeed(cameraPosition, target, speed * Game.Random.Range(15f, 28f)));
		}
	}

	private void CacheIfNeeded()
	{
		// If DestroyVisual has hidden the renderers, they are shown while the clone is made and
		// hidden again afterwards. The clone stays inactive and is reused until OnDestroy or
		// OnRecycle destroys it.
		bool destroyed = disabledTextMeshPros.Count > 0 || disabledRenderers.Count > 0;
		if (destroyed)
		{
			UnDestroyVisual();
		}
		if (!cachedClone)
		{
			cachedClone = (this.gameObject).CloneVisual(null, 0);
		}
		if (destroyed)
		{
			DestroyVisual();
		}
		cachedClone.SetActive(false);
	}

	public GameObject CloneVisual(bool destroy = false, string newSpriteLayer = null, int spriteSortingOffset = 0)
	{
		CacheIfNeeded();
		// Each result is cloned from the cached copy, not from this chip; when the result has a
		// parent with UnDarkenerParent, that parent highlights its children.
		GameObject result = cachedClone.CloneVisual(newSpriteLayer, spriteSortingOffset);
		if (result.transform.parent != null)
		{
			UnDarkenerParent component = result.transform.parent.gameObject.GetComponent<UnDarkenerParent>();
			if (component)
			{
				component.HighlightChildren();
			}
		}
		if (destroy)
		{
			DestroyVisual();
		}
		return result;
	}

	public void DestroyVisual()
	{
		// Records only components that were enabled, so UnDestroyVisual re-enables exactly those,
		// and a second call adds nothing.
		TextMeshPro[] componentsInChildren = GetComponentsInChildren<TextMeshPro>(true);
		foreach (TextMeshPro textMeshPro in componentsInChildren)
		{
			if (textMeshPro.enabled)
			{
				disabledTextMeshPros.Add(textMeshPro);
				textMeshPro.enabled = false;
			}
		}
		Renderer[] componentsInChildren2 = GetComponentsInChildren<Renderer>(true);
		foreach (Renderer renderer in componentsInChildren2)
		{
			if (renderer.enabled)
			{
				disabledRenderers.Add(renderer);
				renderer.enabled = false;
			}
		}
	}

	public void SwapNotify(bool horizontal)
	{
		string name = (!horizontal) ? "SwapVertical" : "SwapHorizontal";
		// Pulses the animator bool: it is set, evaluated by a zero-length Update so a transition
		// can fire, then reset.
		anim.SetBool("SwapHorizontal", true);
		anim.Update(0f);
		anim.SetBool("SwapHorizontal", false);
	}

	public void UnDestroyVisual()
	{
		foreach (TextMeshPro disabledTextMeshPro in disabledTextMeshPros)
		{
			// Components destroyed since they were hidden fail Unity's null check and are skipped.
			if (disabledTextMeshPro)
			{
				disabledTextMeshPro.enabled = true;
			}
		}
		foreach (Renderer disabledRenderer in disabledRenderers)
		{
			if (disabledRenderer)
			{
				disabledRenderer.enabled = true;
			}
		}
		disabledTextMeshPros.Clear();
		disabledRenderers.Clear();
	}

	public void Flashing(int eventCount)
	{
		// No flash starts while this behaviour is not active and enabled.
		if (!this.isActiveAndEnabled)
		{
			return;
		}
		StartCoroutine(FlashingUntil(eventCount));
	}

	private IEnumerator FlashingUntil(int eventCount)
	{
		anim.SetBool("Flashing", true);
		// Flashing lasts until the session's EventCount differs from the value passed in; the
		// !this check skips the reset if the chip was destroyed meanwhile.
		while (eventCount == MonoService<SessionAssistant>.Instance.CurrentSession.EventCount)
		{
			yield return 0;
		}
		if (!this)
		{
			yield break;
		}
		anim.SetBool("Flashing", false);
	}

	public void AddImpulse(Vector3 value, float time = 0f, float duration = 0.25f)
	{
	}

	private void ClearImpulses()
	{
		impulses.Clear();
		previousImpulseTotal = currentImpulseTotal;
		currentImpulseTotal = Vector3.zero;
	}

	private Vector3 CalculateImpulseTotal()
	{
		return Vector3.zero;
	}

	private bool UpdateImpulseEffect()
	{
		CalculateImpulseTotal();

		// With no impulses, the normal fall proceeds. Otherwise a waypoint to the parent is queued
		// and the fall is held this frame; the impulses are dropped when the chip has no slot or
		// its slot's block has a level above 0.
		if (impulses.Count == 0)
		{
			return true;
		}

		if(Points.Count == 0){
			Points.Add(this.transform.parent.position);
		}

		if (!_chip.Slot ||
		   (_chip.Slot.Block != null && _chip.Slot.Block.Level > 0))
		{
			impulses.Clear();
			return false;
		}

		var changeInTotalImpulseForce = currentImpulseTotal - previousImpulseTotal;
		// Moves by the change in total impulse since the last clear, scaled by frame time.
		this.transform.position += changeInTotalImpulseForce * Time.smoothDeltaTime;
		return false;
	}

	private void OnDrawGizmos()
	{
		if (!_chip)
		{
			return;
		}
		// In the editor, draws a red cross over busy chips and a green line from the chip to its
		// slot.
		if (_chip.Busy)
		{
			Gizmos.color = UnityEngine.Color.red;
			Gizmos.DrawLine(this.transform.position + new Vector3(0.1f, 0.1f), this.transform.position - new Vector3(0.1f, 0.1f));
			Gizmos.DrawLine(this.transform.position + new Vector3(-0.1f, 0.1f), this.transform.position - new Vector3(-0.1f, 0.1f));
		}
		Gizmos.color = UnityEngine.Color.green;
		if (_chip.Slot)
		{
			Gizmos.DrawLine(this.transform.position, _chip.Slot.transform.position);
		}
	}

	public override void OnRetrieve()
	{
		// A chip taken from the pool starts out not ready to fall until its first fall step clears
		// the flag.
		ViewNotReadyToFall = true;
	}

	public override void OnRecycle()
	{
		// Resets every movement, bounce and visual field so a pooled chip starts fresh; _moving
		// and _falling are set directly, so no stop messages are broadcast.
		if (cachedClone != null)
		{
			UnityEngine.Object.Destroy(cachedClone);
			cachedClone = null;
		}
		LastFellTime = 0f;
		_moving = false;
		Goal = Vector3.zero;
		Points.Clear();
		Speed = 0f;
		_manualyUnmasked = false;
		TotalDistanceTraveled = 0f;
		_totalSlotDistanceTraveled = 0f;
		ViewNotReadyToFall = false;
		_pointsAccrued = 0;
		_falling = false;
		_speedCalculatedThisFrame = false;
		SlotArrivalCallback = null;

		UnDestroyVisual();

		ClearImpulses();
		// Restarts the ResetToDefault state at time 0 and steps the animator so the reset pose is
		// applied before reuse.
		anim.Play("ResetToDefault", 0, 0f);
		anim.Update(1.401298E-45f);
		anim.Update(1.401298E-45f);
	}
}
