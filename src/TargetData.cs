/*
 * Describes one level goal, which is a chip color, a power chip chosen by PowerId or a block
 * chosen by BlockName, together with a Count and a TargetMethod. The display name and target text
 * are worked out from content lookups on first use and cached per instance. Progress is not stored
 * here: the current session's board is asked what remains, and that answer also drives the basket
 * minigame interface.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class TargetData : IBasketMinigameTargetable
{
    public TargetData() { }

    [SerializeField]
    public ChipColor Color;

    /// <summary>
    /// The explicit interface setter discards what it is given, so only the serialized Color field
    /// decides the target's color.
    /// </summary>
    ChipColor IBasketMinigameTargetable.Color
    {
        get
        {
            return Color;
        }
        set
        {
        }
    }

    bool IBasketMinigameTargetable.CanAbsorb(Chip chip)
    {
        return Color == chip.Color;
    }

    /// <summary>
    /// Does nothing; progress is read from the board through GetLevel instead.
    /// </summary>
    void IBasketMinigameTargetable.CollectTarget(int targets)
    {
    }

    bool IBasketMinigameTargetable.IsCompleted()
    {
        return GetLevel() <= 0;
    }

    [SerializeField]
    public TargetMethod TargetMethod;

    public int Count = 0;

    public int PowerId = -1;

    [NonSerialized]
    protected string name;

    public string BlockName;

    /// <summary>
    /// Allows for overriding the name.
    /// </summary>
    public string TargetTypeName;

    public string Name
    {
        get
        {
            // Resolved once and cached in name. TargetTypeName comes first, then BlockName, then
            // the color name for a color target (Color ≥ 0, PowerId ≤ 0), and otherwise the chip
            // type registered for PowerId.
            if (string.IsNullOrEmpty(name))
            {
                if (!string.IsNullOrEmpty(TargetTypeName))
                {
                    name = TargetTypeName;
                }
                else if (!string.IsNullOrEmpty(BlockName))
                {
                    name = BlockName;
                }
                else
                {
                    name = Color >= 0 && PowerId <= 0 ?
                          Color.ToString() : PowerId > 0 ? MonoService<ContentAssistant>.Instance.ChipById[PowerId].chipType : BlockName;
                     
                }
            }
            return name;
        }
    }

    [NonSerialized]
    protected string targetText;

    public string TargetId
    {
        get
        {
            // Not cached; follows the same color, power and block order as Name but gives the
            // numeric PowerId, so PowerId 5 yields "5".
            return Color >= 0 && PowerId <= 0 ? Color.ToString() : PowerId > 0 ? PowerId.ToString() : BlockName;
        }
    }

    public string TargetText
    {
        get
        {
            // A color target caches an empty string, which IsNullOrEmpty still treats as unset, so
            // it re-enters this branch on every call but always gets empty text. Block text is
            // localized, falls back to the raw key, and stays null when the prefab or its IBlock
            // is missing.
            if (string.IsNullOrEmpty(targetText))
            {
                if (Color >= 0 && PowerId <= 0)
                {
                    targetText = string.Empty;
                }
                else if (PowerId > 0)
                {
                    targetText = MonoService<ContentAssistant>.Instance.ChipById[PowerId].TargetText;
                }
                else
                {
                    UnityEngine.GameObject blockGameObject = MonoService<ContentAssistant>.Instance.GetPrefab(ResourceCategory.Blocks, BlockName);
                    if (blockGameObject)
                    {
                        IBlock block = blockGameObject.GetComponent<IBlock>();
                        if (block)
                        {
                            string localized = MonoService<LocalizationAssistant>.Instance.GetLocalized(block.TargetText);
                            targetText = string.IsNullOrEmpty(localized) ? block.TargetText : localized;
                        }
                    }
                }
            }

            return targetText;
        }
    }

    /// <summary>
    /// The cached name and target text are copied too, so a clone shows the same strings without
    /// another lookup.
    /// </summary>
    public TargetData Clone()
    {
        TargetData target = new TargetData()
        {
            Color = Color,
            TargetMethod = TargetMethod,
            Count = Count,
            PowerId = PowerId,
            BlockName = BlockName,
            TargetTypeName = TargetTypeName,
            name = name,
            targetText = targetText,
            _level = _level
        };

        return target;
    }

    public bool IsTargetABlock()
    {
        return BlockName != string.Empty;
    }

    int _level = 0;

    public int GetLevel()
    {
        // Needs an active session; IsCompleted treats a remaining count of 0 or less as done.
        int level = MonoService<SessionAssistant>.Instance.CurrentSession.Board.GetRemaining(this);
        return level;
    }
}
