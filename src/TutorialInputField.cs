/*
 * Shows a title and puts the given text in the input field, with null shown as empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialInputField : MonoBehaviour
{
    public Text title;
    public InputField field;

    public void Initialize(string titleString, string currentValue)
    {
        // Set Text
        title.text = titleString;

        // Set Field Value
        field.text = currentValue ?? string.Empty;
    }
}
