// Stand-in for UnityEngine (animation): the Animator runs its controller's states by time. Parameters are kept; each frame
// the current state's normalizedTime advances with Time.deltaTime, clip events fire, and the first transition whose
// condition holds is taken at once (a trigger is used up by it), calling OnStateExit on the state left.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		internal string name, tag;
		public int shortNameHash { get; internal set; }
		public float normalizedTime { get; internal set; }
		public float length { get; internal set; }
		public bool IsName(string name) => this.name != null && this.name == name;
		public bool IsTag(string tag) => this.tag != null && this.tag == tag;
	}

	public struct AnimatorClipInfo
	{
		public AnimationClip clip { get; internal set; }
		public float weight { get; internal set; }
	}

	public class Animator : Behaviour
	{
		readonly Dictionary<int, float> values = new Dictionary<int, float>();
		readonly HashSet<int> triggers = new HashSet<int>();
		RuntimeAnimatorController controller;
		internal RuntimeAnimatorController.State state;
		float normalizedTime;
		bool fresh;

		public Animator() { ModuleTicker.Add(this); }

		// FNV-1a: the same name always gives the same id.
		public static int StringToHash(string name)
		{
			uint h = 2166136261;
			foreach (char c in name ?? "") h = (h ^ c) * 16777619;
			return (int)h;
		}

		public float speed { get; set; } = 1f;

		public RuntimeAnimatorController runtimeAnimatorController
		{
			get => controller;
			set { controller = value; Rebind(); }
		}

		public AnimatorControllerParameter[] parameters => controller?.parameters.ToArray() ?? new AnimatorControllerParameter[0];

		public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
		public void SetBool(int id, bool value) => values[id] = value ? 1f : 0f;
		public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);
		public void SetInteger(int id, int value) => values[id] = value;
		public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
		public void SetFloat(int id, float value) => values[id] = value;
		public void SetTrigger(string name) => SetTrigger(StringToHash(name));
		public void SetTrigger(int id) => triggers.Add(id);
		public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));
		public void ResetTrigger(int id) => triggers.Remove(id);

		/// <summary>Back to the default state with every parameter cleared.</summary>
		public void Rebind()
		{
			values.Clear();
			triggers.Clear();
			Enter(controller?.states.FirstOrDefault(), 0f);
		}

		public bool HasState(int layerIndex, int stateID) => layerIndex == 0 && controller?.Find(stateID) != null;

		public void Play(string stateName) => Play(StringToHash(stateName), 0, 0f);
		public void Play(string stateName, int layer, float normalizedTime) => Play(StringToHash(stateName), layer, normalizedTime);
		public void Play(int stateNameHash, int layer, float normalizedTime)
		{
			var s = controller?.Find(stateNameHash);
			if (s == null) { Debug.LogWarning(name + ": Animator.Play: state could not be found"); return; }
			Leave();
			Enter(s, float.IsInfinity(normalizedTime) || normalizedTime < 0f ? 0f : normalizedTime);
		}

		public bool IsInTransition(int layerIndex) => false;

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => state == null || layerIndex != 0 ? default :
			new AnimatorStateInfo { name = state.name, tag = state.tag, shortNameHash = StringToHash(state.name), normalizedTime = normalizedTime, length = Clip.length };

		// Transitions are taken at once, so there is never a next state.
		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => default;

		public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) => state == null || layerIndex != 0 ? new AnimatorClipInfo[0] :
			new[] { new AnimatorClipInfo { clip = Clip, weight = 1f } };

		AnimationClip Clip => controller.ClipOf(state);

		/// <summary>Advances the animator by deltaTime seconds (times speed), as the engine does each frame.</summary>
		public void Update(float deltaTime)
		{
			if (state == null) return;
			float length = Mathf.Max(Clip.length, 0.0001f);
			float before = fresh ? -1f : normalizedTime;
			fresh = false;
			normalizedTime += deltaTime * speed / length;
			if (!state.loop) Clip.Fire(gameObject, before < 0f ? -1f : before * length, Mathf.Min(normalizedTime, 1f) * length);
			else if (before >= 0f && Mathf.Floor(before) == Mathf.Floor(normalizedTime)) Clip.Fire(gameObject, before % 1f * length, normalizedTime % 1f * length);
			else
			{
				// A loop that wrapped: the rest of the last cycle, then the start of the new one.
				if (before >= 0f) Clip.Fire(gameObject, before % 1f * length, length);
				Clip.Fire(gameObject, -1f, normalizedTime % 1f * length);
			}
			// A few steps at most, so transitions cannot run in a circle within one frame.
			for (int i = 0; i < 8 && TakeTransition(); i++) { }
		}

		bool TakeTransition()
		{
			foreach (var t in controller.transitions)
			{
				if (t.from != null ? t.from != state.name : t.to == state.name) continue;
				if (!Holds(t)) continue;
				var to = controller.states.FirstOrDefault(s => s.name == t.to);
				if (to == null) continue;
				if (t.parameter != null && triggers.Contains(StringToHash(t.parameter))) triggers.Remove(StringToHash(t.parameter));
				Leave();
				Enter(to, 0f);
				return true;
			}
			return false;
		}

		bool Holds(RuntimeAnimatorController.Transition t)
		{
			if (t.parameter == null) return !state.loop && normalizedTime >= 1f;
			int id = StringToHash(t.parameter);
			var p = controller.parameters.FirstOrDefault(x => x.name == t.parameter);
			float v = values.TryGetValue(id, out var x) ? x : 0f;
			switch (p?.type ?? AnimatorControllerParameterType.Trigger)
			{
				case AnimatorControllerParameterType.Trigger: return triggers.Contains(id);
				case AnimatorControllerParameterType.Bool: return (v != 0f) == (t.value != 0f);
				case AnimatorControllerParameterType.Int: return (int)v == (int)t.value;
				default: return v > t.value;
			}
		}

		void Enter(RuntimeAnimatorController.State s, float time)
		{
			state = s;
			normalizedTime = time;
			fresh = true;
		}

		void Leave()
		{
			if (state == null) return;
			var info = GetCurrentAnimatorStateInfo(0);
			foreach (var b in state.behaviours ?? new StateMachineBehaviour[0]) b.OnStateExit(this, info, 0);
		}

		internal void Tick(float deltaTime)
		{
			if (isActiveAndEnabled) Update(deltaTime);
		}
	}
}
