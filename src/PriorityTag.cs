using UnityEngine;

/// <summary>
/// Orders target icons: the icon with the highest Value is the level's main target.
/// </summary>
public class PriorityTag : MonoBehaviour
{
	public int Value;
}
