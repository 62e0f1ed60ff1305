/*
 * Editor panel for a basket block that adds three text fields on top of the base block menu: one
 * for "SequenceId", one for "LinkedSequenceId" and one for "Countdown". Each field is bound to a
 * string entry in the shared ToolsMenu blockData Properties dictionary. On enable, the base class
 * runs first. After that, a missing dictionary is created and seeded with Countdown "1", or in
 * edit mode the fields are filled from the stored values. Listeners are attached after the fields
 * are filled and are removed on disable, so every edit writes straight through and calls
 * BlockDataChanged. The panel also sets a shared mode label.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class BasketContextMenu : BlockContextMenu
{
    [SerializeField]
    private InputField ourId;
    [SerializeField]
    private InputField linkedId;
    [SerializeField]
    private InputField countdown;
    public Text EditModeLabel;

    /// <summary>
    /// Each handler stores the raw text unparsed and then notifies ToolsMenu through
    /// BlockDataChanged.
    /// </summary>
    private void OurIdChange(string newValue)
    {
        MonoService<ToolsMenu>.Instance.blockData.Properties["SequenceId"] = newValue;
        MonoService<ToolsMenu>.Instance.BlockDataChanged();
    }
    private void LinkedIdChange(string newValue)
    {
        MonoService<ToolsMenu>.Instance.blockData.Properties["LinkedSequenceId"] = newValue;
        MonoService<ToolsMenu>.Instance.BlockDataChanged();
    }
    private void CountdownChange(string newValue)
    {
        MonoService<ToolsMenu>.Instance.blockData.Properties["Countdown"] = newValue;
        MonoService<ToolsMenu>.Instance.BlockDataChanged();
    }

    protected override void OnEnable()
    {
        // The base runs first, because when no block is being edited it replaces blockData with a
        // new BlockData before this method inspects it.
        base.OnEnable();
        //if new basket
        if (!MonoService<ToolsMenu>.Instance.isEditingBlock() || MonoService<ToolsMenu>.Instance.blockData == null || MonoService<ToolsMenu>.Instance.blockData.Properties == null)
        {
            // An existing dictionary is kept as is. Only a missing one is created and given
            // Countdown "1", so the edit branch's direct indexer can later find that key.
            if (MonoService<ToolsMenu>.Instance.blockData.Properties == null)
            {
                MonoService<ToolsMenu>.Instance.blockData.Properties = new Dictionary<string, string>();
                MonoService<ToolsMenu>.Instance.blockData.Properties["Countdown"] = "1";
            }
            if (EditModeLabel == null)
            {
                EditModeLabel = GameObject.Find("EditModeLabel").GetComponent<Text>();
            }
        }
        else
        {
            // The sequence ids may be unset and then show as empty; Countdown must be present,
            // or the dictionary indexer throws KeyNotFoundException.
            ourId.text = MonoService<ToolsMenu>.Instance.blockData.Properties.ContainsKey("SequenceId") ? MonoService<ToolsMenu>.Instance.blockData.Properties["SequenceId"] : string.Empty;
            linkedId.text = MonoService<ToolsMenu>.Instance.blockData.Properties.ContainsKey("LinkedSequenceId") ? MonoService<ToolsMenu>.Instance.blockData.Properties["LinkedSequenceId"] : string.Empty;
            countdown.text = MonoService<ToolsMenu>.Instance.blockData.Properties["Countdown"];
        }
        // Listeners are added only after the fields are filled, so setting the text above does not
        // fire the handlers and write the values back.
        this.ourId.onValueChanged.AddListener(this.OurIdChange);
        this.linkedId.onValueChanged.AddListener(this.LinkedIdChange);
        this.countdown.onValueChanged.AddListener(this.CountdownChange);
        // selectBlockMode true shows "Mode:Select" in red, and false shows "Mode:Brush" in green.
        SetEditModeLabel(MonoService<ToolsMenu>.Instance.selectBlockMode);
    }

    /// <summary>
    /// The label is looked up by name only on first use. The second check returns without changing
    /// anything if the lookup gave no Text component.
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
        // The same method references used in OnEnable are removed so the delegates match.
        // base.OnDisable runs last and resets blockData after the handlers are unhooked.
        this.ourId.onValueChanged.RemoveListener(this.OurIdChange);
        this.linkedId.onValueChanged.RemoveListener(this.LinkedIdChange);
        this.countdown.onValueChanged.RemoveListener(this.CountdownChange);
        base.OnDisable();
    }

}
