/*
 * Makes one superfood activation yield SuperfoodInOneShoot superfoods while the boost is selected.
 * It does this through SuperfoodCreator's override hook, consuming the boost on the first call.
 */
namespace Boosts
{
    using SharedCore;
    using System;

    public class DoubleSuperFoodBoost : BaseBoost
    {
        public int SuperfoodInOneShoot = 2;

        public override void Equip()
        {
            if (base.IsSelected)
            {
                base.Equip();
                // Each time SuperfoodCreator invokes this override, it runs Use before returning
                // the count of 2.
                SuperfoodCreator.OverrideGetSuperfoodChainedActivation = new Func<int>(this.GetDoubleSuperfoods);
            }
        }

        public int GetDoubleSuperfoods()
        {
            this.Use();
            return this.SuperfoodInOneShoot;
        }

        public override void Unequip()
        {
            base.Unequip();
            SuperfoodCreator.OverrideGetSuperfoodChainedActivation = null;
        }

        public override void Use()
        {
            base.Use();
            base.Consume();
            // After the creator's pre-settle work finishes, OnEquipNextBoost is broadcast so the
            // next boost can be equipped.
            SuperfoodCreator.OnPerformPreSettleOperationFinished = delegate {
                Messenger.Broadcast(BoostsAssistant.OnEquipNextBoost);
            };
        }
    }
}
