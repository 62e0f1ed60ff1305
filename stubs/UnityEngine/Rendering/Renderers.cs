// Stand-in for UnityEngine (rendering): renderers keep their materials, sorting and flags; nothing is drawn. Reading
// material (or materials) gives the renderer its own copies of the shared ones, as the engine does.
using System.Linq;

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] shared = new Material[0];
		bool ownCopies;
		bool enabled0 = true;

		public bool enabled { get => enabled0; set => enabled0 = value; }
		public string sortingLayerName { get => SortingLayer.IDToName(sortingLayerID); set => sortingLayerID = SortingLayer.NameToID(value); }
		public int sortingLayerID { get; set; }
		public int sortingOrder { get; set; }
		public bool receiveShadows { get; set; } = true;
		public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;

		public Material sharedMaterial
		{
			get => shared.Length > 0 ? shared[0] : null;
			set { shared = new[] { value }; ownCopies = false; }
		}

		public Material material
		{
			get => materials.FirstOrDefault();
			set { shared = new[] { value }; ownCopies = true; }
		}

		public Material[] materials
		{
			get
			{
				if (!ownCopies) { shared = shared.Select(m => m == null ? null : new Material(m)).ToArray(); ownCopies = true; }
				return (Material[])shared.Clone();
			}
			set { shared = (Material[])value.Clone(); ownCopies = true; }
		}

		// The world box of the object: its position, scaled by its size (a sprite's own size for a sprite renderer).
		public Bounds bounds => new Bounds(transform.position, Vector3.Scale(LocalSize, transform.lossyScale));
		internal virtual Vector3 LocalSize => Vector3.one;
	}

	public class MeshRenderer : Renderer { }

	public class TrailRenderer : Renderer
	{
		public void Clear() { }
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
		public bool flipX { get; set; }
		internal override Vector3 LocalSize => sprite == null ? Vector3.zero : (Vector3)(sprite.rect.size / sprite.pixelsPerUnit);
	}
}
