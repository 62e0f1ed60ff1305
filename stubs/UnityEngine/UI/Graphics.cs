// Stand-in for UnityEngine (UI): Graphic, Image and Text keep what is set on them; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		public virtual Color color { get; set; } = Color.white;
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Image : MaskableGraphic
	{
		Sprite overrideSprite0;

		public Sprite sprite { get; set; }
		// Shown in place of sprite while set; reads back the sprite when none is set.
		public Sprite overrideSprite { get => overrideSprite0 != null ? overrideSprite0 : sprite; set => overrideSprite0 = value; }
		float fill = 1f;
		public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
	}

	public class Text : MaskableGraphic
	{
		string value = "";
		public virtual string text { get => value; set => this.value = value ?? ""; }
		public int fontSize { get; set; } = 14;
	}

}
