using UnityEngine;


/// <summary>
/// Show/Hide the children objects based on the current screen orientation
/// That means that having this component in a game object with 2 layout groups: Portrait and Landscape
/// Will allow you to move it in playmode without worrying about the UI being affected, since the masking will be done automatically
/// </summary>
public class ScreenOrientationMask : MonoBehaviour
{
    public enum ScreenOrientation
    {
        Portrait,
        Landscape
    }

    /// <summary>
    /// The orientation for which the children will be displayed
    /// </summary>
	public ScreenOrientation screenOrientation;

    void Awake()
    {
        // Subscribed once in Awake and removed only in OnDestroy, so resizes toggle the children even
        // while this component is disabled.
        UIAssistant.onScreenResize += UpdateContent;
    }

    void OnDestroy()
    {
        UIAssistant.onScreenResize -= UpdateContent;
    }

	// Use this for initialization
    void OnEnable()
    {
		UpdateContent();
	}


	// Hides the children if the screen's width/height ratio doesn't match screenOrientation
    void UpdateContent()
    {
		// A square screen counts as portrait.
		bool isIpadBewl = Screen.width > Screen.height;
		bool active = (screenOrientation == ScreenOrientation.Portrait && !isIpadBewl) || 
					  (screenOrientation == ScreenOrientation.Landscape && isIpadBewl);

		// Only direct children are toggled.
		foreach (Transform child in transform)
		{
			child.gameObject.SetActive(active);
		}
	}
}
