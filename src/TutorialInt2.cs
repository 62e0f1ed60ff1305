/*
 * Shows a title and writes an int2's x and y into two input fields as text.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialInt2 : MonoBehaviour
{
    public Text title;
    public InputField x;
    public InputField y;

    public void Initialize(string titleString, int2 currentValue)
    {
        // Set Text
        title.text = titleString;

        // Set Field Value
        x.text = currentValue.x.ToString();
        y.text = currentValue.y.ToString();
    }
}
