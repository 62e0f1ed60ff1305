/*
 * Base block editor panel that binds two optional InputFields to the Group and Level of the shared
 * ToolsMenu blockData. On enable, a new block gets a fresh BlockData, while an edited block has
 * its current values shown in the fields. Listeners are attached after that and detached on
 * disable. Every disable replaces blockData with a new BlockData. Subclasses extend OnEnable and
 * OnDisable and call the base first and last respectively.
 */
using static BoardData;
using SharedCore;
using UnityEngine;
using UnityEngine.UI;

public class BlockContextMenu : MonoBehaviour
{
    [SerializeField]
    private InputField groupId;
    [SerializeField]
    private InputField strength;

    public void setGroupIdText(string idText)
    {
        this.groupId.text = idText;
    }

    public void setStrengthText(string strText)
    {
        this.strength.text = strText;
    }

    /// <summary>
    /// The text is converted with ToInt(0) before it is stored. The handlers are static because
    /// they only touch the shared ToolsMenu, and the same method groups are passed to
    /// RemoveListener.
    /// </summary>
    private static void UpdateGroup(string newValue)
    {
        MonoService<ToolsMenu>.Instance.blockData.Group = newValue.ToInt(0);
        MonoService<ToolsMenu>.Instance.BlockDataChanged();
    }
    private static void UpdateLevel(string newValue)
    {
        MonoService<ToolsMenu>.Instance.blockData.Level = newValue.ToInt(0);
        MonoService<ToolsMenu>.Instance.BlockDataChanged();
    }

    protected virtual void OnEnable()
    {
        if (!MonoService<ToolsMenu>.Instance.isEditingBlock())
        {
            MonoService<ToolsMenu>.Instance.blockData = new BlockData();
        }
        else
        {
            // Unity's bool conversion is false for an unassigned or destroyed field, so either
            // field may be left out of a prefab.
            if (this.groupId)
            {
                this.groupId.text = MonoService<ToolsMenu>.Instance.blockData.Group.ToString();
            }

            if (this.strength)
            {
                this.strength.text = MonoService<ToolsMenu>.Instance.blockData.Level.ToString();
            }
        }
        if (this.groupId)
        {
            this.groupId.onValueChanged.AddListener(BlockContextMenu.UpdateGroup);
        }
        if (this.strength)
        {
            this.strength.onValueChanged.AddListener(BlockContextMenu.UpdateLevel);
        }
    }

    protected virtual void OnDisable()
    {
        // This clears the shared block data each time a panel closes, so the next panel does not
        // start from this one's values.
        MonoService<ToolsMenu>.Instance.blockData = new BlockData();
        if (this.groupId)
        {
            this.groupId.onValueChanged.RemoveListener(BlockContextMenu.UpdateGroup);
        }
        if (this.strength)
        {
            this.strength.onValueChanged.RemoveListener(BlockContextMenu.UpdateLevel);
        }
    }
}
