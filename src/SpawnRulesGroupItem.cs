/*
 * Edits one SpawnRulesGroup through a row of controls plus a list of child PieceSpawnRulesItem
 * rows, one for each PieceSpawnRules. Set copies the group into the controls, creates a row for
 * each piece and then attaches listeners. Every change in this row or in a child row ends in Save,
 * which reads the controls back and rebuilds the group's Pieces as a new weighted list from the
 * rows' rules and weights. Disabling removes the listeners and destroys every child row, so the
 * editor must be Set again to show the group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class SpawnRulesGroupItem : MonoBehaviour
{
    public Transform piecesList;
    public Transform pieceSpawnRulesPrefab;

    [SerializeField] private InputField idInput;
    [SerializeField] private Dropdown modeDropdown;
    
    [Space (10), Header("Transition to")]
    [SerializeField] private GameObject TransitionToIdItem;
    [SerializeField] private InputField TransitionToIdItemInputField;

    private SpawnRulesGroup spawnRulesGroup;
    private GeneratorGroupsEditableProperty generatorGroupsEditableProperty;

    /// <summary>
    /// Child rows keyed by the rules object each one edits. AddItem skips a rules object that is
    /// already present, and Save builds Pieces from these keys.
    /// </summary>
    private Dictionary<PieceSpawnRules, PieceSpawnRulesItem> pieces;

    private void Awake()
    {
        this.pieces = new Dictionary<PieceSpawnRules, PieceSpawnRulesItem>();
        // The mode dropdown lists the GeneratorMode names, which Save parses back from the
        // caption.
        this.modeDropdown.PopulateDropdownWithEnum(typeof(GeneratorMode));
    }

    private void OnDisable()
    {
        this.UnsubscribeEvents();
        
        // Rows are destroyed and the map is cleared, so a later Set starts from an empty list.
        foreach (var item in this.pieces)
        {
            Destroy(item.Value.gameObject);
        }
        this.pieces.Clear();
    }

    public void Set(GeneratorGroupsEditableProperty ggep, SpawnRulesGroup srg)
    {
        this.spawnRulesGroup = srg;
        this.generatorGroupsEditableProperty = ggep;

        this.idInput.text = srg.id + string.Empty;
        this.modeDropdown.SetDrodownValue(srg.mode.ToString());

        this.TransitionToIdItemInputField.text = srg.idTransitionTo.ToString();
        // This reads spawnRulesGroup.mode, so the group must be assigned above first.
        this.ToogleTransitionToItem();

        // Each AddItem calls Save, so while loading, the group is rebuilt once per piece.
        this.SetItems(srg.Pieces.ToList());
        
        this.SubscribeEvents();
    }

    public void SetItems(List<PieceSpawnRules> pList)
    {
        foreach (var item in pList)
        {
            this.AddItem(item);
        }
    }

    public void DeleteItem(PieceSpawnRules psr)
    {
        if (this.pieces.ContainsKey(psr))
        {
            Destroy(this.pieces[psr].gameObject);
            this.pieces.Remove(psr);
        }
        this.Save();
    }

    public void AddNewItem()
    {
        var newttr = new PieceSpawnRules();
        // A new rule starts with SpawnInitial on and its other fields at their defaults. The row's
        // Set still needs a chip that matches its powerupId and Color.
        newttr.SpawnInitial = true;
        this.AddItem(newttr);
    }

    private void ToogleTransitionToItem()
    {
        if (this.TransitionToIdItem)
        {
            // The transition id applies only to FixedToRandom mode, so the field is hidden for
            // other modes. The Unity null check skips layouts that lack it.
            this.TransitionToIdItem.SetActive(this.spawnRulesGroup.mode == GeneratorMode.FixedToRandom);
        }
    }

    public void AddScoreChips()
    {
        // Adds six rules, one for each listed ChipColor, all with powerupId 10.
        var newttr = new PieceSpawnRules();
        newttr.SpawnInitial = true;
        newttr.Color = ChipColor.Blue;
        newttr.powerupId = 10;
        this.AddItem(newttr);

         newttr = new PieceSpawnRules();
        newttr.SpawnInitial = true;
        newttr.Color = ChipColor.Red;
        newttr.powerupId = 10;
        this.AddItem(newttr);

        newttr = new PieceSpawnRules();
        newttr.SpawnInitial = true;
        newttr.Color = ChipColor.Orange;
        newttr.powerupId = 10;
        this.AddItem(newttr);

        newttr = new PieceSpawnRules();
        newttr.SpawnInitial = true;
        newttr.Color = ChipColor.Green;
        newttr.powerupId = 10;
        this.AddItem(newttr);

        newttr = new PieceSpawnRules();
        newttr.SpawnInitial = true;
        newttr.Color = ChipColor.Purple;
        newttr.powerupId = 10;
        this.AddItem(newttr);

        newttr = new PieceSpawnRules();
        newttr.SpawnInitial = true;
        newttr.Color = ChipColor.Yellow;
        newttr.powerupId = 10;
        this.AddItem(newttr);
    }

    public List<PieceSpawnRules> GetPiecesList()
    {
        // The order follows the dictionary's enumeration and becomes the order in Pieces.
        return this.pieces.Select(i => i.Key).ToList();
    }

    private void AddItem(PieceSpawnRules piece)
    {
        if (!this.pieces.ContainsKey(piece))
        {
            // The row is placed under piecesList as its last child, so rows appear in the order
            // they are added.
            Transform ttr = Instantiate(this.pieceSpawnRulesPrefab);
            ttr.SetParent(this.piecesList);
            ttr.SetAsLastSibling();
            
            var ttrItem = ttr.GetComponent<PieceSpawnRulesItem>();
            // The row loads the rules, subscribes its listeners and keeps a reference back here
            // for its own Save and Delete.
            ttrItem.Set(this, piece);
            this.pieces[piece] = ttrItem;
            this.Save();
        }
    }

    public void Save()
    {
        int.TryParse(this.idInput.text, out this.spawnRulesGroup.id);
        // Enum.Parse with ignoreCase true reads the mode from the visible caption and throws if
        // the caption is not a GeneratorMode name.
        this.spawnRulesGroup.mode = (GeneratorMode)Enum.Parse(typeof(GeneratorMode), this.modeDropdown.captionText.text, true);

        // idTransitionTo is updated only in FixedToRandom mode; in other modes it keeps its old
        // value.
        if (this.spawnRulesGroup.mode == GeneratorMode.FixedToRandom && this.TransitionToIdItemInputField)
        {
            int.TryParse(this.TransitionToIdItemInputField.text, out this.spawnRulesGroup.idTransitionTo);
        }

        if (this.spawnRulesGroup.Pieces != null)
        {
            this.spawnRulesGroup.Pieces.Clear();
        }

        // Pieces is replaced with a new list rather than patched, so it matches the current rows
        // exactly.
        this.spawnRulesGroup.Pieces = new SharedCore.WeightedProbabilityList<PieceSpawnRules>();
        var psrTemp = this.GetPiecesList();

        for (int i = 0; i < psrTemp.Count; i++)
        {
            // Weights come from the rules' weight fields, which each row has already parsed in its
            // own Save.
            this.spawnRulesGroup.Pieces.Add(psrTemp[i], psrTemp[i].weight);
        }
    }

    private void OnEditorModeValueChanged(int value)
    {
        // Save runs first so that spawnRulesGroup.mode holds the new mode when the toggle reads
        // it.
        this.Save();
        this.ToogleTransitionToItem();
    }

    public void Delete()
    {
        // Removing the group is left to the owning property editor.
        this.generatorGroupsEditableProperty.DeleteItem(this.spawnRulesGroup);
    }

    private void SubscribeEvents()
    {
        this.idInput.onEndEdit.AddListener((a) => this.Save());
        this.TransitionToIdItemInputField.onEndEdit.AddListener((a) => this.Save());
        // A mode change also updates the transition field's visibility, while the other inputs
        // only save.
        this.modeDropdown.onValueChanged.AddListener(this.OnEditorModeValueChanged);
    }

    private void UnsubscribeEvents()
    {
        this.idInput.onEndEdit.RemoveAllListeners();
        this.TransitionToIdItemInputField.onEndEdit.RemoveAllListeners();
        this.modeDropdown.onValueChanged.RemoveAllListeners();
    }
}
