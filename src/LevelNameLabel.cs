/*
 * Shows the selected level's localized name on enable, using a TextMeshPro label found on the same
 * object when none is assigned.
 */
using I2.Loc;
using SharedCore;
using UnityEngine;

public class LevelNameLabel : MonoBehaviour
{
    public TMPro.TextMeshProUGUI LabelTextMesh;

    void Awake()
    {
        if (!LabelTextMesh)
        {
            LabelTextMesh = GetComponent<TMPro.TextMeshProUGUI>();
        }
    }

    void OnEnable()
    {
        if (LabelTextMesh)
        {
            LabelTextMesh.text = Level.GetSelectedLevelNameLocalized();
        }
    }
}
