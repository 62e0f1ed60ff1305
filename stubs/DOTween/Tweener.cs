// Stand-in for DOTween (DG.Tweening): tweens run over the engine's frames by Time.deltaTime, set their value
// through a setter each frame and end on the target value; a zero duration sets it at once.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace DG.Tweening
{
	public abstract class Tween
	{
		static readonly List<Tween> running = new List<Tween>();

		static Tween()
		{
			Engine.FrameStarted += () =>
			{
				foreach (var t in running.ToArray()) t.Advance(Time.deltaTime);
				running.RemoveAll(t => t.done);
			};
			Engine.Resetting += running.Clear;
		}

		protected float duration, elapsed;
		bool done;

		protected void Start()
		{
			if (duration <= 0f) Finish();
			else running.Add(this);
		}

		void Advance(float deltaTime)
		{
			if (done) return;
			elapsed += deltaTime;
			if (elapsed >= duration) Finish();
			else Apply(elapsed / duration);
		}

		void Finish()
		{
			done = true;
			Apply(1f);
		}

		protected abstract void Apply(float t);
	}

	public class Tweener : Tween
	{
		readonly Action<float> apply;

		internal Tweener(float duration, Action<float> apply)
		{
			this.duration = duration;
			this.apply = apply;
			Start();
		}

		protected override void Apply(float t) => apply(t);
	}

	// The TextMeshPro shortcuts.
	public static class ShortcutExtensionsTMPro
	{
		public static Tweener DOGlowColor(this TMP_Text target, Color endValue, float duration)
		{
			Color from = target.glowColor;
			return new Tweener(duration, t => { if (target) target.glowColor = Color.Lerp(from, endValue, t); });
		}
	}
}
