/*
 * Tracks which boosts a player has selected and equipped for a level and the stock held for each
 * character in the local profile. It is driven by messenger events: a board transition equips the
 * selected boosts that still have stock and queues the prioritised ones, an OnEquipNextBoost
 * broadcast equips the next usable one in the queue, and level completion or cleanup resets every
 * boost. Stock is read and changed only through the vault helpers, which create a missing
 * inventory entry on demand. A boosts intro coroutine keeps Animating true until the intro and its
 * pauses are over.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;
using System.Collections;

namespace Boosts
{
	public class BoostsAssistant : MonoService<BoostsAssistant>
	{
		public List<BaseBoost> Boosts;
		public List<Boost> RequiredBoosts = new List<Boost>();

		/// <summary>
		/// The intro plays on the first board of a level, or with no active board, and only when at
		/// least one boost is both selected and equipped.
		/// </summary>
		public bool IsNeedToPlayIntro
		{
			get
			{
				if (Board.Active)
				{
					return Board.Active.IndexInLevel == 0 && GetSelectedAndEquipedBoostTypes().Count > 0;
				}
				return GetSelectedAndEquipedBoostTypes().Count > 0;
			}
		}

		/// <summary>
		/// An empty list counts as satisfied; otherwise every required type needs a selected boost
		/// of that type.
		/// </summary>
		public bool AllRequiredBoostsAreActive()
		{
			return RequiredBoosts.Count == 0 || RequiredBoosts.All(b => Boosts.Exists(i => i.IsSelected && i.BoostType == b));
		}

		/// <summary>
		/// Character whose stock decides whether queued boosts can be equipped; it is set on the
		/// first board and reused by EquipNextBoost.
		/// </summary>
		private TBCharacter.ECharacter _cachedCharacterColor;
		/// <summary>
		/// Boosts with a QueuePriority of 0 or more, in ascending priority, waiting to be equipped
		/// one at a time.
		/// </summary>
		private Queue<BaseBoost> _boostActivationQueue = new Queue<BaseBoost>();
		
		public List<BaseBoost> ReequipForNextBoard = new List<BaseBoost>();

		/// <summary>
		/// Messenger event names; OnEquipNextBoost is also listened to here and triggers
		/// EquipNextBoost.
		/// </summary>
		public static string OnBoostAmountChanged = "OnBoostAmountChanged";
		public static string OnEquipNextBoost = "OnEquipNextBoost";
		public static string OnBoostEquipped = "OnBoostEquipped";
		
		
		private bool isBoostIntroBlocked;
		/// <summary>
		/// True while any boost animates or the intro coroutine is running.
		/// </summary>
		public bool Animating { get { return IsAnyBoostAnimating() || isBoostIntroBlocked; } }

        public SuperfoodCreator SuperfoodMeterCreator;

        public BaseBoost CurrentBoost;

		/// <summary>
		/// Seconds waited before and after the meter's boost intros.
		/// </summary>
		public float PauseBeforeShowIntros = 0.33f; 
		public float PauseAfterShowIntros = 1.5f; 

		/// <summary>
		/// Listeners are added in Awake and removed in OnDestroy, so they stay attached while the
		/// object is disabled.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			SharedCore.Messenger.AddListener<TBCharacter.ECharacter>(Board.OnPreBoardTransition, SetBoostsForTheFirstBoard);
			SharedCore.Messenger.AddListener<LevelData, bool>(SessionAssistant.Events.OnLevelCompleted, SetBoostsForSessionEnd);
			SharedCore.Messenger.AddListener<LevelData>(SessionAssistant.Events.OnLevelCleanup, SessionCleanup);
			SharedCore.Messenger.AddListener(Board.OnNotFinalBoardCompleted, SetBoostForTheNextMultiboardBoard);
			SharedCore.Messenger.AddListener(OnEquipNextBoost, EquipNextBoost);
			SharedCore.Messenger.AddListener("CharacterArrivedAtBoardAndCameraCentered", SheduleBoostsIntro);
		}

		protected void OnDestroy()
		{
			SharedCore.Messenger.RemoveListener<TBCharacter.ECharacter>(Board.OnPreBoardTransition, SetBoostsForTheFirstBoard);
			SharedCore.Messenger.RemoveListener<LevelData, bool>(SessionAssistant.Events.OnLevelCompleted, SetBoostsForSessionEnd);
			SharedCore.Messenger.RemoveListener<LevelData>(SessionAssistant.Events.OnLevelCleanup, SessionCleanup);
			SharedCore.Messenger.RemoveListener(Board.OnNotFinalBoardCompleted, SetBoostForTheNextMultiboardBoard);
			SharedCore.Messenger.RemoveListener(OnEquipNextBoost, EquipNextBoost);
			SharedCore.Messenger.RemoveListener("CharacterArrivedAtBoardAndCameraCentered", SheduleBoostsIntro);
		}

		public void SheduleBoostsIntro()
		{
			if (IsNeedToPlayIntro)
			{
				StartCoroutine(DoBoostsIntro());
			}
		}



		/// <summary>
		/// The flag is set first so Animating reports true even while it waits for the meter.
		/// </summary>
		IEnumerator DoBoostsIntro() {
			isBoostIntroBlocked = true;

			// Waits about five seconds of scaled time for the meter to become active; past that it
			// logs an error, clears the flag and gives up.
			float breakTimeProtector = 5;
			while (!SuperfoodMeterCreator.gameObject.activeInHierarchy && breakTimeProtector>0)
			{
				breakTimeProtector -= Time.deltaTime;
				yield return null;
			}

			if (!SuperfoodMeterCreator.gameObject.activeInHierarchy) {
				Debug.LogError("Can't start the boosts intro! SuperfoodMeterCreator.gameObject.activeInHierarchy == false");
				isBoostIntroBlocked = false;
				yield break;
			}

			yield return new WaitForSeconds(PauseBeforeShowIntros);
			yield return StartCoroutine(SuperfoodMeterCreator.DoPlayBoostIntros());
			yield return new WaitForSeconds(PauseAfterShowIntros);
			isBoostIntroBlocked = false;
		}

		
		
		/// <summary>
		/// The parameter is cached for later queue equips.
		/// </summary>
		public void SetBoostsForTheFirstBoard(TBCharacter.ECharacter TBCharacter)
		{
			_boostActivationQueue.Clear();
			_cachedCharacterColor = TBCharacter;

			_boostActivationQueue.Clear();
			
			foreach (var item in Boosts)
			{
				if (item.IsSelected)
				{
					// Stock is read for the active level's character; a selected boost with none
					// is left unequipped and skipped.
					int boostAmount = GetBoostAmount(item.BoostType, Board.Active.Level.Character);
					if (boostAmount <= 0)
					{
						item.IsEquipped = false;
						continue;
					}

					item.IsEquipped = true;
					// Boosts without a queue priority are equipped at once, so several can be
					// active together.
					if (item.QueuePriority < 0) { // if the item is not in the queue
						TryEquip(item, _cachedCharacterColor);
					}
				}
			}

			// The queue takes every boost with a priority, selected or not; TryEquip unequips the
			// unusable ones as they come up.
			var list = Boosts.Where(b => b.QueuePriority >= 0).OrderBy(b => b.QueuePriority).ToList();
						
			_boostActivationQueue = new Queue<BaseBoost>(list);
			EquipNextBoost();
		}

		public void UnselectAndUnequipAll()
		{
			foreach (var item in Boosts)
			{
				item.IsSelected = false;
				if (item.IsEquipped)
				{
					item.Unequip();
				}
			}

			SharedCore.Messenger.Broadcast(OnBoostAmountChanged);
		}
		
		/// <summary>
		/// Succeeds only for a boost that is selected, marked equipped and in stock for the
		/// character; it becomes CurrentBoost, and a failure unequips it.
		/// </summary>
		bool TryEquip(BaseBoost b, TBCharacter.ECharacter TBCharacter)
		{
			if (b.IsSelected && b.IsEquipped && b.Amount(TBCharacter) > 0){
				CurrentBoost = b;
				b.Equip();
				return true;
			} 
			
			b.Unequip();
			return false;
		}
		
		/// <summary>
		/// Skips unusable entries by recursing: with A unselected at priority 0 and B usable at 1,
		/// A is unequipped and B equipped in one call.
		/// </summary>
		public void EquipNextBoost()
		{
			if (!_boostActivationQueue.Any()) { return; }

			var b = _boostActivationQueue.Dequeue();
			bool result = TryEquip(b, _cachedCharacterColor);
			if (!result) { EquipNextBoost(); return; }
		}
		
		/// <summary>
		/// Called between boards of a level with several boards, so each boost can re-equip for the
		/// next one.
		/// </summary>
		public void SetBoostForTheNextMultiboardBoard()
		{
			foreach (var item in Boosts)
			{
				item.Reequip();
			}
		}
		
		public void SetBoostsForSessionEnd(LevelData l, bool b)
		{
			SessionDestroyed();
		}

		public void SessionCleanup(LevelData l)
		{
			SessionDestroyed();
		}
		
		/// <summary>
		/// Both level completion and cleanup end here, clearing required boosts and resetting every
		/// boost.
		/// </summary>
		void SessionDestroyed()
		{
			RequiredBoosts.Clear();

			foreach (var item in Boosts)
			{
				if (item != null)
				{
					item.SessionReset();
				}
			}
		}
		
		/// <summary>
		/// Chains the chip through every used or equipped boost in list order, each one receiving
		/// the previous result.
		/// </summary>
		public PieceSpawnRules TransformGeneratedChip(PieceSpawnRules newChip)
		{
			foreach (var item in Boosts)
			{
				if (item.IsUsed || item.IsEquipped)
				{
					newChip = item.TransformGeneratedChip(newChip);
				}
			}
			
			return newChip;
		}

		/// <summary>
		/// Checks run in order: a missing or locked boost is Locked, no stock is Empty even when
		/// selected, then Active, otherwise InInventory.
		/// </summary>
		public BoostState GetBoostState(Boost boost, TBCharacter.ECharacter color)
		{
			var b = Boosts.Find(b2 => b2.BoostType == boost);
			if (b && b.IsUnlocked())
			{
				var i = GetOrAddBoostToVault(boost, color);
				if (i.Amount == 0) { return BoostState.Empty; }
				if (b.IsSelected) { return BoostState.Active; }
                return BoostState.InInventory;
            }
            return BoostState.Locked;
		}

		/// <summary>
		/// Creates a default entry when missing, so later reads of that key always find one; an
		/// unready profile is only logged.
		/// </summary>
		public static BoostInventoryItem GetOrAddBoostToVault(Boost boost, TBCharacter.ECharacter color)
		{
			if (MonoService<ProfileAssistant>.Instance == null || MonoService<ProfileAssistant>.Instance.LocalProfile == null) {
				Debug.LogError("ProfileAssistant.Instance.LocalProfile not ready yet, try again latter");
			}

			// The key is the character name followed by the boost name, with no separator.
			string key = color.ToString() + boost.ToString();
			if(!MonoService<ProfileAssistant>.Instance.LocalProfile.BoostsInventory.ContainsKey(key))
			{
				MonoService<ProfileAssistant>.Instance.LocalProfile.BoostsInventory[key] = new BoostInventoryItem(boost, color);
			}

			return MonoService<ProfileAssistant>.Instance.LocalProfile.BoostsInventory[key];
		}

		public static int GetBoostAmount(Boost boost, TBCharacter.ECharacter color)
		{
			var i = GetOrAddBoostToVault(boost, color);
			return i.Amount;
		}

		public List<Boost> GetSelectedBoostTypes()
		{
			// Ordered for the field UI.
			return Boosts.Where(b => b.IsSelected).OrderBy(b => b.FieldUIOrder).Select(b => b.BoostType).ToList();
		}

		public List<Boost> GetSelectedAndEquipedBoostTypes()
		{
			return Boosts.Where(b => b.IsSelected && b.IsEquipped).OrderBy(b => b.FieldUIOrder).Select(b => b.BoostType).ToList();
		}
		
		public List<Boost> GetEquipedBoosts()
		{
			// Ordered by queue priority, the order in which they activate.
			return Boosts.Where(b => b.IsEquipped).OrderBy(b => b.QueuePriority).Select(b => b.BoostType).ToList();
		}

		public List<Boost> GetBoostsForSuperFoodMeter()
		{
			return Boosts.Where(b => b.IsSelected && b.IsEquipped && b.isMeterIcon).OrderBy(b => b.QueuePriority).Select(b => b.BoostType).ToList();
		}

		public bool IsAnyBoostAnimating()
		{
			return Boosts.Any(b => b.Animating);
		}

		/// <summary>
		/// Returns the new stock: with 1 held and -2 applied, the amount is clamped to 0, an error
		/// is logged and 0 is returned.
		/// </summary>
		public static int AdjustBoostVaultAmount(Boost boost, TBCharacter.ECharacter color, int amount)
		{
			string key = color.ToString() + boost.ToString();
			BoostInventoryItem BoostItem = GetOrAddBoostToVault(boost, color);
			BoostItem.Amount += amount;
			
			// Listeners of OnBoostAmountChanged are notified even when the amount was clamped.
			if (BoostItem.Amount < 0) { BoostItem.Amount = 0; Debug.LogError("Boost amount < 0. Trying to use boost with 0 amount");}
			
			MonoService<ProfileAssistant>.Instance.LocalProfile.BoostsInventory[key] = BoostItem;
			
			SharedCore.Messenger.Broadcast(OnBoostAmountChanged);
			return BoostItem.Amount;
		}

		public BaseBoost GetBaseBoost(Boost boost)
		{
			return Boosts.Find(b => b.BoostType == boost);
		}

		public bool IsAnyBoostUnlocked()
		{
			return Boosts.Any(b => b.IsUnlocked());
		}
	}
}
