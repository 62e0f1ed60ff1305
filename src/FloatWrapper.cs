using UnityEngine;

/// <summary>
/// A number set in the inspector on a view, read by the block that shows it (BasketBlock takes
/// its shrink target from it).
/// </summary>
public class FloatWrapper : MonoBehaviour
{
	public float IAmAFloat = 1f;
}
