// Stand-in for UnityEngine (UI): base of the UI components; OnEnable/OnDisable are the engine's messages, overridable by subclasses.
namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void OnEnable() { }
		protected virtual void OnDisable() { }
	}
}
