// Stand-in for UnityEngine (engine modules): advances the components the engine itself runs each frame (Animator,
// Animation, AudioSource) by the last frame's Time.deltaTime, as a frame begins.
using System.Collections.Generic;

namespace UnityEngine
{
	internal static class ModuleTicker
	{
		static readonly List<Component> live = new List<Component>();

		static ModuleTicker()
		{
			Engine.FrameStarted += () => Tick(Time.deltaTime);
			Engine.Resetting += live.Clear;
		}

		internal static void Add(Component c) { live.Add(c); }

		internal static void Tick(float deltaTime)
		{
			live.RemoveAll(c => c == null);
			foreach (var c in live.ToArray())
			{
				if (c == null) continue;
				switch (c)
				{
					case Animator a: a.Tick(deltaTime); break;
					case Animation a: a.Tick(deltaTime); break;
					case AudioSource a: a.Tick(deltaTime); break;
				}
			}
		}
	}
}
