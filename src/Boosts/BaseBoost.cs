/*
 * Tracks the state of one boost component and defines the inventory record that pairs a boost with
 * a character colour and a count. A boost goes from equipped to used. Equip clears the used flag
 * and broadcasts BoostsAssistant.OnBoostEquipped. Use marks the boost used and then unequips it,
 * and SessionReset unequips it and clears the used flag. Consume reports one use to analytics and
 * takes one from the vault of the active board's character, deselecting the boost once none
 * remain. Subclasses change behaviour through the virtual hooks.
 */
using System;
using SharedCore;
using UnityEngine;

namespace Boosts
{
    [Serializable]
    public class BoostInventoryItem
    {
        /// <summary>
        /// Amount defaults to zero when no count is passed.
        /// </summary>
        public BoostInventoryItem(Boost boost, TBCharacter.ECharacter boostColor, int ammount = 0)
        {
            Boost = boost;
            BoostColor = boostColor;
            Amount = ammount;
        }

        public Boost Boost;
        public TBCharacter.ECharacter BoostColor;
        public int Amount;
    }

    public class BaseBoost : MonoBehaviour
    {
        public Boost BoostType; //type of boost this is
        public int UnlockLevel;	// Level of the boost that is unlocked
        public bool isMeterIcon; //use the boost level for the level of the meter

        [Header("Game variables")]
        [Space(10)]

        public bool IsSelected = false;
        protected bool _isEquipped = false;
        protected bool isUsed = false;

        // Game state & results variables
        public int QueuePriority = -1;
        public int FieldUIOrder = -1;

        public bool IsEquipped
        {
            get { return _isEquipped; }
            set { _isEquipped = value; }
        }

        public bool IsUsed
        {
            get { return isUsed; }
            protected set { isUsed = value; }
        }

        #region BaseBoostMethods

        /// <summary>
        /// Counts as unlocked when no profile service exists, when no level is selected (-1), or
        /// when the selected level is UnlockLevel itself. Otherwise the UnlockLevel entry must have
        /// been played at least once. Example: UnlockLevel 5, SelectedLevel 3, level 5 play count 0
        /// gives false.
        /// </summary>
        public bool IsUnlocked()
        {
            if (MonoService<ProfileAssistant>.Instance == null)
            {
                return true;
            }

            if (MonoService<ProfileAssistant>.Instance.LocalProfile.SelectedLevel == -1 || MonoService<ProfileAssistant>.Instance.LocalProfile.SelectedLevel == UnlockLevel)
            {
                return true;
            }

            return MonoService<ProfileAssistant>.Instance.LocalProfile.LevelProgression[UnlockLevel].PlayCount > 0;
        }


        public virtual void Equip()
        {
            _isEquipped = true;
            isUsed = false;
            Messenger.Broadcast(BoostsAssistant.OnBoostEquipped);
        }

        public virtual void Unequip()
        {
            _isEquipped = false;
        }

        public virtual void SessionReset()
        {
            Unequip();
            isUsed = false;
        }

        public virtual void Reequip()
        {
        }

        /// <summary>
        /// isUsed is set before Unequip runs, so an overriding Unequip already sees IsUsed as true.
        /// Any exception is logged and not rethrown.
        /// </summary>
        public virtual void Use()
        {
            try
            {
                isUsed = true;
                Unequip();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        protected void Consume()
        {
            MonoService<AnalyticsAssistant>.Instance.RegisterEventMonitor<BoostsConsumedEvent>(new object[]
            {
                BoostType,
                1
            });
            // The vault is adjusted by -1 for the active board's character. A result below 1 (for
            // example 1 going to 0) deselects the boost.
            var amount = BoostsAssistant.AdjustBoostVaultAmount(BoostType, Board.Active.Level.Character, -1);
            if(amount < 1) IsSelected = false;
        }

        public virtual void BuyBoost()
        {
            IsSelected = true;
        }

        public virtual bool Animating
        {
            get { return false; }
        }

        #endregion


        /// <summary>
        /// Reads the shared count from BoostsAssistant for the given character, not a count stored
        /// on this instance.
        /// </summary>
        public int Amount(TBCharacter.ECharacter TBCharacter)
        {
            return BoostsAssistant.GetBoostAmount(BoostType, TBCharacter);
        }

        /// <summary>
        /// The default passes the generated spawn rules through unchanged.
        /// </summary>
        public virtual PieceSpawnRules TransformGeneratedChip(PieceSpawnRules newChip)
        {
            return newChip;
        }


    }
}
