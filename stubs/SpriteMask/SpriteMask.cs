// Stand-in for the Sprite Mask plug-in (global SpriteMask): a mask component over a renderer that keeps its shape
// (texture, size, pivot) and the objects it masks; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class SpriteMask : MonoBehaviour
{
	public enum Type { Rectangle, Texture }

	public Type type = Type.Rectangle;
	public Texture2D texture;
	public Vector2 size = Vector2.one;
	public Vector2 pivot = new Vector2(0.5f, 0.5f);
	// The objects (with their children) the mask applies to.
	public List<Transform> maskedObjects = new List<Transform>();

	// Applies the mask to the masked objects again after they change; without a renderer there is nothing to redo.
	public void update() { }
}
