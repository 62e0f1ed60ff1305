/*
 * Marks a blocker chip destroyable when an effect hits its cell, and crushes it when a block
 * radius crush names its cell and no block protects it. Events from any board other than
 * Board.Active are ignored.
 */
using DG.Tweening;
using UnityEngine;
	
public class MovableBlockerAttribute : ChipAttribute
{
		public bool CrushWhenMatchedAdjacent = true;
		public bool CrushWhenInEffect = true;

		public override void OnRetrieve ()
		{
				base.OnRetrieve ();
				if (CrushWhenInEffect) {
						SharedCore.Messenger.AddListener<int,int> (Board.OnEffect, OnEffectCheck);
				}
				if (CrushWhenMatchedAdjacent) {
						SharedCore.Messenger.AddListener<int,int> (Board.OnBlockRadiusCrush, OnBlockCrush);
				}
		}

		/// <summary>
		/// Removal mirrors OnRetrieve, so both flags must keep the same values between retrieve and
		/// recycle or a listener stays registered.
		/// </summary>
		public override void OnRecycle ()
		{
				base.OnRecycle ();
				if (CrushWhenInEffect) {
						SharedCore.Messenger.RemoveListener<int,int> (Board.OnEffect, OnEffectCheck);
				}
				if (CrushWhenMatchedAdjacent) {
						SharedCore.Messenger.RemoveListener<int,int> (Board.OnBlockRadiusCrush, OnBlockCrush);
				}
		}
	
		private void OnEffectCheck (int x, int y)
		{
				if (Board.Active != MyBoard) {
						return;
				}
				if (Self.X == x && Self.Y == y) {
						Self.destroyable = true;
				}
		}
	
		private void OnBlockCrush (int x, int y)
		{
				if (Board.Active != MyBoard) {
						return;
				}
				if (Self.X == x && Self.Y == y && !Self.ProtectedByBlock ()) {
						Self.destroyable = true;
						Self.Slot.CrushSlot (false, true, true, false);
				}
		}
}
