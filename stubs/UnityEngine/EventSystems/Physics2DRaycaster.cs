// Stand-in for UnityEngine (event system): the camera component that lets pointer events reach 2D colliders; the host's pointer feed names its target itself.
namespace UnityEngine.EventSystems
{
	public class Physics2DRaycaster : MonoBehaviour { }
}
