/*
 * Edits one TargetData through a method dropdown, a count box and a dropdown of target names.
 * Awake builds the name list from chip, block and under resources plus three fixed names,
 * optionally filtered by a tools setting. Set selects the entry that matches the data and then
 * attaches listeners. Each edit calls Save, which writes the method, the count and the selected
 * target back into the data. Chip names carry a Color and a PowerId, while block, under and fixed
 * names are stored by name only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class TargetItem : MonoBehaviour
{
    [SerializeField] private Dropdown targetMethodDropdown;
    [SerializeField] private InputField countInput;
    [SerializeField] private Dropdown powerDropdown;
    [SerializeField, HideInInspector] private TargetData targetData;

    private TargetsEditableProperty targetEditableProperty;
    private Dictionary<string, Chip> chipTypes;

    // This list blocks powerups from being added to the levels as targets.
    private string[] excludeList = {"CherryChip", "SuperFood","NorvedexFood", "MTL", "M4V", "M4H", "M5", "Random", "DropEnhance","DropCombinePrimary", "DropChip"};


    private void Awake()
    {
        this.targetMethodDropdown.PopulateDropdownWithEnum(typeof(TargetMethod));

        // ToDictionary throws on duplicate chip names.
        this.chipTypes = MonoService<ContentAssistant>.Instance.GetResourcesWithComponent<Chip>().ToDictionary((entry) => entry.name, (entry) => entry);
        var tmpA = MonoService<ContentAssistant>.Instance.BlockById.Values.ToDictionary((entry) => entry.name, entry => (Chip)null);
        var tmpB = MonoService<ContentAssistant>.Instance.UnderById.Values.ToDictionary((entry) => entry.name, entry => (Chip)null);
        // Concat plus GroupBy keeps the first value for each name, so a chip wins over a block of
        // the same name, and on the next line blocks win over unders. Block and under names map to
        // null.
        this.chipTypes = this.chipTypes.Concat(tmpA).GroupBy( d => d.Key ).ToDictionary(d => d.Key, d => d.First().Value);

        this.chipTypes = this.chipTypes.Concat(tmpB).GroupBy(d => d.Key).ToDictionary(d => d.Key, d => d.First().Value);

        // Add throws if a resource already uses one of these three names. All three map to null,
        // so Save stores them by name.
        this.chipTypes.Add("AnyBlock", null);
        this.chipTypes.Add("AnyUnder", null);
        this.chipTypes.Add("None", null);

        if (!MonoService<ToolsMenu>.Instance.FilterTargetList)
        {
            this.powerDropdown.PopulateDropdownWithValues(this.chipTypes.Select(i => i.Key).ToList());
        }
        else
        {
            var toShow = this.chipTypes.Select(i => i.Key).ToList();
            // The loop walks backwards so that RemoveAt does not shift entries not yet checked.
            for (int i = toShow.Count-1; i >=0 ; i--)
            {
                // Only the exact names Chip and Drop are removed here. Exclude entries match
                // anywhere in a name, so any name containing M5 is dropped.
                if(toShow[i] == "Chip"|| toShow[i] == "Drop")
                {
                    toShow.RemoveAt(i);
                    
                    continue;
                }

                foreach (var ex in this.excludeList)
                {
                    if (toShow[i].Contains(ex))
                    {
                        toShow.RemoveAt(i);
                        // The break is needed because after RemoveAt, index i may be out of range
                        // or point to a different name.
                        break;
                    }
                }
                
            }

            // If every name is filtered out, the dropdown is left as it was.
            if (toShow.Count > 0)
            {
                this.powerDropdown.PopulateDropdownWithValues(toShow);
            }
        }
    }

    private void OnDisable()
    {
        this.UnsubscribeEvents();
    }

    public void Set(TargetsEditableProperty tep, TargetData td)
    {
        this.targetData = td;
        this.targetEditableProperty = tep;
        this.countInput.text = td.Count + string.Empty;
        this.targetMethodDropdown.SetDrodownValue(td.TargetMethod.ToString());

        // BlockName is checked first because Save clears it for chips, so a non-empty BlockName
        // means a block, under or fixed name.
        if (td.BlockName != string.Empty)
        {
            this.powerDropdown.SetDrodownValue(td.BlockName);
        }
        else
        if (td.TargetTypeName != string.Empty)
        {
            this.powerDropdown.SetDrodownValue(td.TargetTypeName);
        }
        else
        {
            // Data that has no names is matched to the first chip with both its PowerId and Color,
            // or shows None when no chip matches.
            var powerups = MonoService<ContentAssistant>.Instance.GetResourcesWithComponent<Chip>().Where(chip1 => chip1.PowerId == td.PowerId && chip1.Color == td.Color).ToList();
            this.powerDropdown.SetDrodownValue(powerups.Count > 0 ? powerups[0].name : "None");   
        }

        this.SubscribeEvents();
    }

    public void Save()
    {
        // With None selected nothing is written, so the data keeps its previous target.
        if (this.powerDropdown.captionText.text == "None")
        {
            return;
        }

        this.targetData.TargetMethod = (TargetMethod)Enum.Parse(typeof(TargetMethod), this.targetMethodDropdown.captionText.text, true);
        // A Clear target always saves a count of 0, as does a count that fails to parse.
        if (this.targetData.TargetMethod == TargetMethod.Clear || !int.TryParse(countInput.text, out this.targetData.Count))
        {
            this.targetData.Count = 0;
        }

        Chip chip = null;
        // TryGetValue leaves chip null for names missing from the map, and those names then go
        // through the name-only branch.
        this.chipTypes.TryGetValue(this.powerDropdown.captionText.text, out chip);

        if (chip == null)
        {
            this.targetData.TargetTypeName = this.powerDropdown.captionText.text;
            this.targetData.BlockName = this.powerDropdown.captionText.text;
            // Name-only targets use Color Random and PowerId -1 as their no-chip values.
            this.targetData.Color = ChipColor.Random;
            this.targetData.PowerId = -1;
        }
        else if (chip != null)
        {
            this.targetData.TargetTypeName = this.powerDropdown.captionText.text;

            // Emptying BlockName makes Set select this entry by TargetTypeName the next time.
            this.targetData.BlockName = string.Empty;

            this.targetData.Color = chip.Color;
            this.targetData.PowerId = chip.PowerId;
        }
    }

    public void Delete()
    {
        this.targetEditableProperty.DeleteItem(this.targetData);
    }

    private void SubscribeEvents()
    {
        this.countInput.onEndEdit.AddListener((a) => this.Save());
        this.targetMethodDropdown.onValueChanged.AddListener((a) => this.Save());
        this.powerDropdown.onValueChanged.AddListener((a) => this.Save());
    }

    private void UnsubscribeEvents()
    {
        this.countInput.onEndEdit.RemoveAllListeners();
        this.targetMethodDropdown.onValueChanged.RemoveAllListeners();
        this.powerDropdown.onValueChanged.RemoveAllListeners();
    }
}
