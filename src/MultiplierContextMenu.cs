/*
 * Editor panel for a multiplier block, built on the base block menu. It binds a color toggle and
 * four wall toggles to string entries in the shared blockData Properties. "Color" holds "2" when
 * the toggle is on and "4" when it is off, and "Left", "Right", "Top" and "Bottom" hold "1" or
 * "0". On enable, a missing dictionary is seeded with "4" and all walls "0". In edit mode the
 * toggles are read back from the stored values. Handlers are attached after that and removed on
 * disable, and each change calls BlockDataChanged.
 */
using SharedCore;
using UnityEngine;
using UnityEngine.UI;

public class MultiplierContextMenu : BlockContextMenu
{
    [SerializeField]
    private Toggle purpleOrBlue;
    [SerializeField]
    private Toggle leftWall;
    [SerializeField]
    private Toggle rightWall;
    [SerializeField]
    private Toggle topWall;
    [SerializeField]
    private Toggle bottomWall;

    public Text EditModeLabel;

    private void PurpleOrViewChange(bool newValue)
    {
        // Stores "2" for on and "4" for off. The read-back in OnEnable treats only "2" as on.
        MonoService<ToolsMenu>.Instance.blockData.Properties["Color"] = newValue ? 2.ToString() : 4.ToString();
        MonoService<ToolsMenu>.Instance.BlockDataChanged();
    }

    private void LeftChange(bool newValue)
    {
        MonoService<ToolsMenu>.Instance.blockData.Properties["Left"] = newValue ? "1" : "0";
        MonoService<ToolsMenu>.Instance.BlockDataChanged();
    }

    private void RightChange(bool newValue)
    {
        MonoService<ToolsMenu>.Instance.blockData.Properties["Right"] = newValue ? "1" : "0";
        MonoService<ToolsMenu>.Instance.BlockDataChanged();
    }
    private void TopChange(bool newValue)
    {
        MonoService<ToolsMenu>.Instance.blockData.Properties["Top"] = newValue ? "1" : "0";
        MonoService<ToolsMenu>.Instance.BlockDataChanged();
    }
    private void BottomChange(bool newValue)
    {
        MonoService<ToolsMenu>.Instance.blockData.Properties["Bottom"] = newValue ? "1" : "0";
        MonoService<ToolsMenu>.Instance.BlockDataChanged();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        if (!MonoService<ToolsMenu>.Instance.isEditingBlock() || MonoService<ToolsMenu>.Instance.blockData == null || MonoService<ToolsMenu>.Instance.blockData.Properties == null)
        {
            if (MonoService<ToolsMenu>.Instance.blockData.Properties == null)
            {
                MonoService<ToolsMenu>.Instance.blockData.Properties = new System.Collections.Generic.Dictionary<string, string>();
                // The seeded defaults match every toggle in its off state.
                MonoService<ToolsMenu>.Instance.blockData.Properties["Color"] = 4.ToString();
                MonoService<ToolsMenu>.Instance.blockData.Properties["Left"] = "0";
                MonoService<ToolsMenu>.Instance.blockData.Properties["Right"] = "0";
                MonoService<ToolsMenu>.Instance.blockData.Properties["Top"] = "0";
                MonoService<ToolsMenu>.Instance.blockData.Properties["Bottom"] = "0";
            }
            if (EditModeLabel == null)
            {
                EditModeLabel = GameObject.Find("EditModeLabel").GetComponent<Text>();
            }
        }
        else
        {
            // The indexer needs all five keys to be present, or it throws KeyNotFoundException.
            // Any color value other than "2", for example "4", leaves the toggle off.
            purpleOrBlue.isOn = MonoService<ToolsMenu>.Instance.blockData.Properties["Color"] == 2.ToString();
            leftWall.isOn = MonoService<ToolsMenu>.Instance.blockData.Properties["Left"] == "1";
            rightWall.isOn = MonoService<ToolsMenu>.Instance.blockData.Properties["Right"] == "1";
            topWall.isOn = MonoService<ToolsMenu>.Instance.blockData.Properties["Top"] == "1";
            bottomWall.isOn = MonoService<ToolsMenu>.Instance.blockData.Properties["Bottom"] == "1";
        }
        // Toggles are set before the listeners are attached, so restoring their state does not
        // write back or call BlockDataChanged.
        this.purpleOrBlue.onValueChanged.AddListener(this.PurpleOrViewChange);
        this.leftWall.onValueChanged.AddListener(this.LeftChange);
        this.rightWall.onValueChanged.AddListener(this.RightChange);
        this.topWall.onValueChanged.AddListener(this.TopChange);
        this.bottomWall.onValueChanged.AddListener(this.BottomChange);
        // The label is red "Mode:Select" when selectBlockMode is true, and green "Mode:Brush"
        // otherwise.
        SetEditModeLabel(MonoService<ToolsMenu>.Instance.selectBlockMode);
    }
    /// <summary>
    /// Looks the label up by name on first use. It returns without changes if no Text component is
    /// found.
    /// </summary>
    public void SetEditModeLabel(bool editing)
    {
        if (EditModeLabel == null)
        {
            EditModeLabel = GameObject.Find("EditModeLabel").GetComponent<Text>();
        }

        if (EditModeLabel == null)
        {
            return;
        }

        if (editing == true)
        {
            //if we are in edit mode
            EditModeLabel.text = "Mode:Select";
            EditModeLabel.color = Color.red;
        }
        else
        {
            EditModeLabel.text = "Mode:Brush";
            EditModeLabel.color = Color.green;
        }
    }
    protected override void OnDisable()
    {
        // Unhooks the same handlers added in OnEnable before the base resets blockData.
        this.purpleOrBlue.onValueChanged.RemoveListener(this.PurpleOrViewChange);
        this.leftWall.onValueChanged.RemoveListener(this.LeftChange);
        this.rightWall.onValueChanged.RemoveListener(this.RightChange);
        this.topWall.onValueChanged.RemoveListener(this.TopChange);
        this.bottomWall.onValueChanged.RemoveListener(this.BottomChange);
        base.OnDisable();
    }
}
