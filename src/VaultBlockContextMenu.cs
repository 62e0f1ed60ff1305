/*
 * Editor context menu for a vault block. It binds one input field to the "VaultGroupId" entry in
 * ToolsMenu.Instance.blockData.Properties. It follows the same pattern as the cannon menu:
 * OnEnable loads or prepares the data and then subscribes the handler, and OnDisable unsubscribes
 * it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class VaultBlockContextMenu : BlockContextMenu
{
    [SerializeField]
    InputField vaultGroupId;
    public Text EditModeLabel;
    
    private readonly string VaultGroupIdKey = "VaultGroupId";

    /// <summary>
    /// Stores the typed text unparsed and then calls BlockDataChanged.
    /// </summary>
    void OnVaultGroupIdChange(string newValue)
    {
        ToolsMenu.Instance.blockData.Properties[VaultGroupIdKey] = newValue;
        ToolsMenu.Instance.BlockDataChanged();
    }

    // We are not using these properties until we restore Linking
    void LinkedIdChange(string newValue)
    {
    }

    void CountdownChange(string newValue)
    {
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // Unlike the cannon menu, this branch only makes sure the dictionary exists. It leaves
        // Level and the strength text as they are.
        if (!ToolsMenu.Instance.isEditingBlock() || ToolsMenu.Instance.blockData == null || ToolsMenu.Instance.blockData.Properties == null)
        {
            // No default VaultGroupId is written here; the select branch shows a missing one as
            // empty.
            if (ToolsMenu.Instance.blockData.Properties == null)
            {
                ToolsMenu.Instance.blockData.Properties = new Dictionary<string, string>();
            }

            if (EditModeLabel == null)
            {
                EditModeLabel = GameObject.Find("EditModeLabel").GetComponent<Text>();
            }
        }
        else
        {
            //works only when a block is selected in select mode.
            vaultGroupId.text = ToolsMenu.Instance.blockData.Properties.ContainsKey(VaultGroupIdKey) ? ToolsMenu.Instance.blockData.Properties[VaultGroupIdKey] : string.Empty;
        }
        // The handler is added after the field has been filled, so loading the value does not
        // write it back.
        vaultGroupId.onValueChanged.AddListener(OnVaultGroupIdChange);

        SetEditModeLabel(ToolsMenu.Instance.selectBlockMode);
    }

    /// <summary>
    /// Finds the object named EditModeLabel the first time it is needed. Passing true shows
    /// "Mode:Select" in red, and false shows "Mode:Brush" in green. If no Text component was found,
    /// the label is left unchanged.
    /// </summary>
    public void SetEditModeLabel(bool editing)
    {
        if (EditModeLabel == null)
            EditModeLabel = GameObject.Find("EditModeLabel").GetComponent<Text>();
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

    protected override void OnDisable()
    {
        // Removes the same delegate added in OnEnable before the base class disables.
        vaultGroupId.onValueChanged.RemoveListener(OnVaultGroupIdChange);
        base.OnDisable();
    }
}
