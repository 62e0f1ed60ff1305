/*
 * Publishes the size and anchored position of the active field rectangle, plus its parent's size,
 * into static fields for other code to read. Enabling an instance makes it main and refreshes
 * those values.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class FieldArea : MonoBehaviour
{
	public static Vector2 position = new Vector2 { };
	public static Vector2 size = new Vector2 { };
	public static Vector2 screen_size = new Vector2 { };
	static FieldArea _main;
	public static FieldArea main
	{
		get
		{
			// Unity's overloaded bool test also treats a destroyed instance as missing, which
			// triggers a new scene search.
			if (!_main)
				_main = FindObjectOfType<FieldArea>();
			return _main;
		}
		set
		{
			_main = value;
		}
	}

	#region MonoBehaviour implementation
	RectTransform rect;

	void Awake()
	{
		rect = transform as RectTransform;

		var image = GetComponent<Image>();
		// Any Image on the marker is hidden, so only its layout is used.
		if (image)
			image.enabled = false;
	}

	void OnEnable()
	{
		main = this;
		UpdateParameters();
	}
	#endregion

	public void UpdateParameters()
	{
		size = rect.rect.size;
		position = rect.anchoredPosition;
		// Requires the parent to be a RectTransform.
		screen_size = (rect.parent as RectTransform).rect.size;
	}
}
