/*
 * Radio-style button: a click marks this GroupButton on and every other GroupButton under the same
 * parent off. It tints each one's "Shadow" child image with HighlightColor or Color to match.
 */
using UnityEngine;
using UnityEngine.UI;

public class GroupButton : MonoBehaviour
{
    public bool ButtonOn;
    public Button MyButton;
    public Image Shadow;
    public Color Color = new Color32(38, 104, 146, 170);
    public Color HighlightColor = new Color32(23, 127, 193, 255);

    private void OnEnable()
    {
        Shadow = transform.FindChild("Shadow").GetComponent<Image>();
        MyButton = GetComponent<Button>();
        MyButton.onClick.AddListener(BeenClicked);
    }

    public void BeenClicked()
    {
        var buttons = transform.parent.GetComponentsInChildren<GroupButton>();

        foreach (var button in buttons)
        {
            // For example, with three siblings, clicking the second sets ButtonOn to false, true,
            // false and highlights only the second shadow.
            button.ButtonOn = button == this;

            button.Shadow.color = button == this ? HighlightColor : Color;
        }
    }
}
