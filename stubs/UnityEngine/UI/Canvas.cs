// Stand-in for UnityEngine (UI): the canvas components; a canvas's enabled flag is kept, nothing is laid out or drawn.
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public sealed class Canvas : Behaviour { }
}

namespace UnityEngine.UI
{
	public class CanvasScaler : UIBehaviour { }
}
