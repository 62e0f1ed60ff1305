/*
 * Editor context menu for a cannon block. It binds four wall toggles and a rotation input to
 * string entries in ToolsMenu.Instance.blockData.Properties. OnEnable either seeds default
 * properties or loads the selected block's values into the controls, and then subscribes the
 * change handlers. OnDisable removes those same handlers, so enabling again does not stack
 * duplicates. Each handler writes one key and then calls BlockDataChanged.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CannonContextMenu : BlockContextMenu
{
    [SerializeField]
    Toggle leftWall;

    [SerializeField]
    Toggle rightWall;

    [SerializeField]
    Toggle topWall;

    [SerializeField]
    Toggle bottomWall;

    [SerializeField]
    InputField rotate;
    public Text EditModeLabel;

    /// <summary>
    /// Toggles are stored as "1" or "0". OnEnable treats only "1" as on.
    /// </summary>
    void LeftChange(bool newValue)
    {
        ToolsMenu.Instance.blockData.Properties["Left"] = newValue ? "1" : "0";
        ToolsMenu.Instance.BlockDataChanged();
    }

    void RightChange(bool newValue)
    {
        ToolsMenu.Instance.blockData.Properties["Right"] = newValue ? "1" : "0";
        ToolsMenu.Instance.BlockDataChanged();
    }

    void TopChange(bool newValue)
    {
        ToolsMenu.Instance.blockData.Properties["Top"] = newValue ? "1" : "0";
        ToolsMenu.Instance.BlockDataChanged();
    }
    
    void BottomChange(bool newValue)
    {
        ToolsMenu.Instance.blockData.Properties["Bottom"] = newValue ? "1" : "0";
        ToolsMenu.Instance.BlockDataChanged();
    }

    /// <summary>
    /// The rotation is stored exactly as typed, with no parsing or range check.
    /// </summary>
    private void RotateChange(string newValue)
    {
        ToolsMenu.Instance.blockData.Properties["Rotate"] = newValue;
        ToolsMenu.Instance.BlockDataChanged();
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // This branch runs when no block is being edited or the block has no properties. It marks
        // the data with Level -1 and shows "-1" as the strength.
        if (!ToolsMenu.Instance.isEditingBlock() || ToolsMenu.Instance.blockData == null || ToolsMenu.Instance.blockData.Properties == null)
        {
            ToolsMenu.Instance.blockData.Level = -1;
            setStrengthText("-1");
            // Defaults are written only when the dictionary is missing, so existing entries are
            // kept.
            if (ToolsMenu.Instance.blockData.Properties == null)
            {
                ToolsMenu.Instance.blockData.Properties = new Dictionary<string, string>();
                ToolsMenu.Instance.blockData.Properties["Left"] = "0";
                ToolsMenu.Instance.blockData.Properties["Right"] = "0";
                ToolsMenu.Instance.blockData.Properties["Top"] = "0";
                ToolsMenu.Instance.blockData.Properties["Bottom"] = "0";
                ToolsMenu.Instance.blockData.Properties["Rotate"] = "0";

            }
            if (EditModeLabel == null)
            {
                EditModeLabel = GameObject.Find("EditModeLabel").GetComponent<Text>();
            }
        }else
        {
            //works only when a block is selected in select mode.
            leftWall.isOn = ToolsMenu.Instance.blockData.Properties["Left"] == "1" ? true : false;
            rightWall.isOn = ToolsMenu.Instance.blockData.Properties["Right"] == "1" ? true : false;
            topWall.isOn = ToolsMenu.Instance.blockData.Properties["Top"] == "1" ? true : false;
            bottomWall.isOn = ToolsMenu.Instance.blockData.Properties["Bottom"] == "1" ? true : false;
            // Rotate is copied straight into the input field as a raw string.
            rotate.text = ToolsMenu.Instance.blockData.Properties["Rotate"];
        }
        // Listeners are added only after the controls have been loaded. Because of this, setting
        // isOn and text above does not write back to blockData or call BlockDataChanged.
        leftWall.onValueChanged.AddListener(LeftChange);
        rightWall.onValueChanged.AddListener(RightChange);
        topWall.onValueChanged.AddListener(TopChange);
        bottomWall.onValueChanged.AddListener(BottomChange);
        rotate.onValueChanged.AddListener(RotateChange);

        // The label shows Select mode or Brush mode according to
        // ToolsMenu.Instance.selectBlockMode.
        SetEditModeLabel(ToolsMenu.Instance.selectBlockMode);
    }

    /// <summary>
    /// Finds the object named EditModeLabel the first time it is needed. Passing true shows
    /// "Mode:Select" in red, and false shows "Mode:Brush" in green.
    /// </summary>
    public void SetEditModeLabel(bool editing)
    {
        if (EditModeLabel == null)
            EditModeLabel = GameObject.Find("EditModeLabel").GetComponent<Text>();
        // If no Text component was found, the label is left unchanged.
        if (EditModeLabel == null)
            return;
        if (editing)
        {
            EditModeLabel.text = "Mode:Select";
            EditModeLabel.color = Color.red;
        }
        else
        {
            EditModeLabel.text = "Mode:Brush";
            EditModeLabel.color = Color.green;
        }
    }

    /// <summary>
    /// Removes exactly the delegates added in OnEnable before the base class disables.
    /// </summary>
    protected override void OnDisable()
    {
        leftWall.onValueChanged.RemoveListener(LeftChange);
        rightWall.onValueChanged.RemoveListener(RightChange);
        topWall.onValueChanged.RemoveListener(TopChange);
        bottomWall.onValueChanged.RemoveListener(BottomChange);
        rotate.onValueChanged.RemoveListener(RotateChange);
        base.OnDisable();
    }
}
