// Stand-in for UnityEngine (animation): an Animator's controller as the host describes it: parameters, states (each with a clip
// that gives its length, a tag, whether it loops, and state machine behaviours) and transitions taken on a parameter or at a state's end.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

	public class AnimatorControllerParameter
	{
		public string name;
		public AnimatorControllerParameterType type;
	}

	public class RuntimeAnimatorController : Object
	{
		internal class State
		{
			public string name, tag;
			public AnimationClip clip;
			public bool loop;
			public StateMachineBehaviour[] behaviours;
		}

		internal class Transition
		{
			public string from, to, parameter;
			public float value;
		}

		internal readonly List<AnimatorControllerParameter> parameters = new List<AnimatorControllerParameter>();
		internal readonly List<State> states = new List<State>();
		internal readonly List<Transition> transitions = new List<Transition>();

		public AnimationClip[] animationClips => states.Where(s => s.clip != null).Select(s => s.clip).Distinct().ToArray();

		internal State Find(int hash) => states.FirstOrDefault(s => Animator.StringToHash(s.name) == hash);
		internal virtual AnimationClip ClipOf(State s) => s.clip;

		/// <summary>Host entry: declares a parameter.</summary>
		public RuntimeAnimatorController AddParameter(string name, AnimatorControllerParameterType type)
		{
			parameters.Add(new AnimatorControllerParameter { name = name, type = type });
			return this;
		}

		/// <summary>Host entry: adds a state; the first one added is the default state. No clip gives a 0.5 s clip of the state's name.</summary>
		public RuntimeAnimatorController AddState(string name, AnimationClip clip = null, string tag = null, bool loop = false, params StateMachineBehaviour[] behaviours)
		{
			states.Add(new State { name = name, clip = clip ?? new AnimationClip(name), tag = tag, loop = loop, behaviours = behaviours });
			return this;
		}

		/// <summary>Host entry: a transition from a state (null: from any state) to another, taken when the parameter holds
		/// (a trigger is set, a bool is true, an int equals value, a float exceeds value), or at the state's end when parameter is null.</summary>
		public RuntimeAnimatorController AddTransition(string from, string to, string parameter = null, float value = 0f)
		{
			transitions.Add(new Transition { from = from, to = to, parameter = parameter, value = value });
			return this;
		}
	}

	public class AnimatorOverrideController : RuntimeAnimatorController
	{
		readonly Dictionary<string, AnimationClip> overrides = new Dictionary<string, AnimationClip>();
		RuntimeAnimatorController baseController;

		public AnimatorOverrideController() { }
		public AnimatorOverrideController(RuntimeAnimatorController controller) { runtimeAnimatorController = controller; }

		public RuntimeAnimatorController runtimeAnimatorController
		{
			get => baseController;
			set
			{
				baseController = value;
				parameters.Clear(); states.Clear(); transitions.Clear();
				if (value == null) return;
				parameters.AddRange(value.parameters); states.AddRange(value.states); transitions.AddRange(value.transitions);
			}
		}

		// The clip that replaces the named original clip; null when none does.
		public AnimationClip this[string name]
		{
			get => overrides.TryGetValue(name, out var c) ? c : null;
			set => overrides[name] = value;
		}

		internal override AnimationClip ClipOf(State s) => s.clip != null && this[s.clip.name] != null ? this[s.clip.name] : s.clip;
	}

	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
	}
}
