using UnityEngine;

/// <summary>
/// Marks a sprite that GameObject.CloneVisual leaves out of the visual copy.
/// </summary>
public class SkipClone : MonoBehaviour
{
}
