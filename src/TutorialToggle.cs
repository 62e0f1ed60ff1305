/*
 * Shows a title and sets the toggle to the given boolean.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialToggle : MonoBehaviour
{
    public Text title;
    public Toggle field;

    public void Initialize(string titleString, bool currentValue)
    {
        // Set Text
        title.text = titleString;

        // Set Field Value
        field.isOn = currentValue;
    }
}
