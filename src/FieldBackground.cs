/*
 * Sizes the background Image to the screen's aspect ratio, on enable and whenever UIAssistant
 * reports a screen resize. A static sprite, if set, replaces the one assigned in the editor.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class FieldBackground : MonoBehaviour
{
	public static Sprite background = null;

	#region MonoBehaviour implementation
	Image image;

	void Awake()
	{
		image = GetComponent<Image>();
		UIAssistant.onScreenResize += LoadBackground;
	}

	void OnEnable()
	{
		LoadBackground();
	}

	void OnDestroy()
	{
		UIAssistant.onScreenResize -= LoadBackground;
	}
	#endregion

	void LoadBackground()
	{
		// When no static sprite is set, the sprite from the editor stays, and the next line needs
		// one to exist.
		if (background != null)
			image.sprite = background;
		var texture = image.sprite.texture;
		float tr = 1f * texture.width / texture.height;
		float sr = 1f * Screen.width / Screen.height;
		var rectTransform = transform as RectTransform;
		// A 2048x1024 texture gives tr 2.0, and a 1920x1080 screen gives sr about 1.78. The image
		// is relatively wider, so it extends 600 units past the left and right edges instead of
		// the top and bottom.
		if (tr > sr)
		{
			rectTransform.offsetMin = new Vector2(-600, 0);
			rectTransform.offsetMax = new Vector2(600, 0);
		}
		else
		{
			rectTransform.offsetMin = new Vector2(0, -600);
			rectTransform.offsetMax = new Vector2(0, 600);
		}
	}
}
