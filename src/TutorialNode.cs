using UnityEngine;
using UnityEngine.UI;

public class TutorialNode : MonoBehaviour
{
    // Components
    public Text name;
    public GameObject content;
    public Button add;
    public Button remove;
    public Button up;
    public Button down;
    public Button delete;

    /// <summary>
    /// Add and remove buttons are hidden unless canAddRemove is set; up, down and delete are left
    /// as they are.
    /// </summary>
    public void Initialize(string nodeType, bool canAddRemove = false)
    {
        // Set text
        name.text = nodeType;

        // Decide whether to exclude add and remove buttons
        add.gameObject.SetActive(canAddRemove);
        remove.gameObject.SetActive(canAddRemove);
    }
}
