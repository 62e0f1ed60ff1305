using System.Collections;
using UnityEngine;

/// <summary>
/// A panel of a UI page. Shown by activating it and playing its "show" clip, hidden by playing its
/// "hide" clip and then deactivating it; without a clip (or when instant) the change is at once.
/// uiAnimation counts the panels animating now (other code raises it for its own UI animations).
/// </summary>
public class CPanel : MonoBehaviour
{
	public static int uiAnimation;

	public string show = "Show";
	public string hide = "Hide";

	Coroutine running;
	bool animating;

	public Animation Animation { get { return GetComponent<Animation>(); } }

	public bool IsPlaying { get { return animating; } }

	protected virtual void OnEnable() { }

	protected virtual void OnDisable()
	{
		// A panel switched off mid-animation stops counting.
		SetAnimating(false);
		running = null;
	}

	public void SetVisible(bool visible, bool instant)
	{
		if (running != null)
		{
			StopCoroutine(running);
			running = null;
			SetAnimating(false);
		}
		if (!visible && !gameObject.activeSelf)
			return;
		gameObject.SetActive(true);
		string clip = visible ? show : hide;
		var animation = Animation;
		if (instant || !animation || string.IsNullOrEmpty(clip) || !animation.Play(clip))
		{
			gameObject.SetActive(visible);
			return;
		}
		SetAnimating(true);
		running = StartCoroutine(WaitForClip(animation, visible));
	}

	IEnumerator WaitForClip(Animation animation, bool visible)
	{
		while (animation.isPlaying)
			yield return null;
		SetAnimating(false);
		running = null;
		if (!visible)
			gameObject.SetActive(false);
	}

	void SetAnimating(bool value)
	{
		if (animating == value)
			return;
		animating = value;
		uiAnimation += value ? 1 : -1;
	}
}
