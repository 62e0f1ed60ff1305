/*
 * Binds one row of editor UI to a single PieceSpawnRules object. Set fills the dropdown and fields
 * from the rules and only then attaches listeners, and every later edit writes the whole row back
 * through Save. Save copies each control into the rules and then asks the owning
 * SpawnRulesGroupItem to rebuild its weighted list, so a row change always reaches the group.
 * Editing the weight goes through CheckSharedWeightAndSave, which can first push the same weight
 * to sibling rows. Listeners are removed on disable, so a row must be Set again before it reacts
 * to edits.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class PieceSpawnRulesItem : MonoBehaviour
{
    [SerializeField] private Dropdown powerDropdown;
    [SerializeField] private Toggle spawnToggle;
    [SerializeField] private Toggle sharedWeightToggle;
    [SerializeField] private InputField weightInput;
    [SerializeField] private InputField minOnBoardInput;
    [SerializeField] private InputField maxOnBoardInput;
    [SerializeField] private InputField moveIntervalInput;
    [SerializeField] private InputField maxMovesInput;
    [SerializeField] private InputField totalInput;
    [SerializeField] private InputField maxSpawnPerMoveInput;
    [SerializeField] private Toggle requireTopSpawning;

    private PieceSpawnRules pieceSpawnRules;
    private SpawnRulesGroupItem spawnRulesGroupItem;
    
    /// <summary>
    /// Maps each chip resource's name, as shown in the dropdown, to that chip. Save looks the
    /// selected caption up here to get Color and PowerId, so every caption must be a key.
    /// </summary>
    private Dictionary<string, Chip> powerNameToPowerId = new Dictionary<string, Chip>();

    /// <summary>
    /// Last chip passed to UpdatePowerDropdown; passing a different chip, or passing firstTime,
    /// rebuilds the dropdown.
    /// </summary>
    private Chip oldChip = null;

    private void Awake()
    {
    }

    private void OnDisable()
    {
        this.UnsubscribeEvents();
    }

    public void Set(SpawnRulesGroupItem srgi, PieceSpawnRules psr)
    {
        this.pieceSpawnRules = psr;
        this.spawnRulesGroupItem = srgi;

        //update dropdown
        var firstPowerup = MonoService<ContentAssistant>.Instance.GetResourcesWithComponent<Chip>().Where(chip1 => chip1.PowerId == psr.powerupId && chip1.Color == psr.Color).First(); ;
        // The chip above is found with First(), which throws when no resource matches both
        // powerupId and Color. Passing true forces the rebuild even if the same chip was shown
        // before.
        this.UpdatePowerDropdown(firstPowerup, true);

        this.spawnToggle.isOn = psr.SpawnInitial;
        // The shared-weight toggle is not stored in the rules, so it starts off on every Set.
        this.sharedWeightToggle.isOn = false;
        this.weightInput.text = psr.weight.ToString();
        this.minOnBoardInput.text = psr.MinOnBoard.ToString();
        this.maxOnBoardInput.text = psr.MaxOnBoard.ToString();
        this.moveIntervalInput.text = psr.MoveInterval.ToString();
        this.maxMovesInput.text = psr.MaxMoves.ToString();
        this.totalInput.text = psr.Total.ToString();
        this.maxSpawnPerMoveInput.text = psr.MaxSpawnPerMove.ToString();
        this.requireTopSpawning.isOn = psr.RequireSpawnUpTop;

        // Listeners are attached after the controls are filled, so the assignments above do not
        // trigger Save on half-loaded values.
        this.SubscribeEvents();
    }

    public void CheckSharedWeightAndSave()
    {
        // -1 marks a weight that failed to parse; only a parsed, non-negative weight is copied to
        // other rows.
        var sharedWeight = -1;
        // TryParse writes straight into the rules and leaves weight at 0 when the text is not a
        // number.
        if (int.TryParse(this.weightInput.text, out this.pieceSpawnRules.weight))
        {
            sharedWeight = this.pieceSpawnRules.weight;
        }

        if (this.sharedWeightToggle.isOn && sharedWeight >= 0)
        {
            var count = 0;

            var parent = this.gameObject.transform.parent;
            // Siblings are found through the shared parent, so the result includes this row
            // itself, which the loop skips.
            var selfCoponents = parent.GetComponentsInChildren<PieceSpawnRulesItem>();
            if (selfCoponents.Length > 0)
            {
                for (int i = 0; i < selfCoponents.Length; i++)
                {
                    // Rows match on powerupId alone, so color variants share the weight. For
                    // example, with weight 5 and three other rows of the same powerupId, each gets
                    // 5 and count ends at 3.
                    if (selfCoponents[i] != this && this.pieceSpawnRules.powerupId == selfCoponents[i].pieceSpawnRules.powerupId)
                    {
                        count++;
                        selfCoponents[i].pieceSpawnRules.weight = sharedWeight;
                        selfCoponents[i].weightInput.text = sharedWeight.ToString();
                    }
                }
            }
            Debug.Log("Shared Weight Toggle is on, copied weight " + sharedWeight + " to " + (count) + " chips.");
        }

        // Save reparses every field and then rebuilds the group list, which picks up the weights
        // just written into the sibling rows' rules.
        this.Save();
    }

    public void Save()
    {
        this.pieceSpawnRules.SpawnInitial = this.spawnToggle.isOn;
        // Each int.TryParse sets its field to 0 when the text does not parse, so a cleared box
        // saves as 0.
        int.TryParse(this.weightInput.text, out this.pieceSpawnRules.weight);
        int.TryParse(this.minOnBoardInput.text, out this.pieceSpawnRules.MinOnBoard);
        int.TryParse(this.maxOnBoardInput.text, out this.pieceSpawnRules.MaxOnBoard);
        int.TryParse(this.moveIntervalInput.text, out this.pieceSpawnRules.MoveInterval); 
        int.TryParse(this.maxMovesInput.text, out this.pieceSpawnRules.MaxMoves);
        int.TryParse(this.totalInput.text, out this.pieceSpawnRules.Total);
        int.TryParse(this.maxSpawnPerMoveInput.text, out this.pieceSpawnRules.MaxSpawnPerMove);
        this.pieceSpawnRules.RequireSpawnUpTop = this.requireTopSpawning.isOn;
        // The caption must be a key of powerNameToPowerId, or the indexer throws. This holds
        // because PopulatePowerDropdownWithValues fills both the map and the dropdown from the
        // same chips.
        this.pieceSpawnRules.Color = this.powerNameToPowerId[this.powerDropdown.captionText.text].Color;
        this.pieceSpawnRules.powerupId = this.powerNameToPowerId[this.powerDropdown.captionText.text].PowerId;

        // The group rebuilds its weighted list from all rows, so weight changes reach it only
        // through this call.
        this.spawnRulesGroupItem.Save();
    }

    public void Delete()
    {
        // The group destroys this row's GameObject and saves without these rules.
        this.spawnRulesGroupItem.DeleteItem(this.pieceSpawnRules);
    }

    private void UpdatePowerDropdown(Chip newChip, bool firstTime = false)
    {
        if (this.oldChip != newChip || firstTime)
        {
            this.oldChip = newChip;
            PopulatePowerDropdownWithValues();

            // FirstOrDefault on a dictionary yields a default pair whose Key is null when nothing
            // matches, which the check below catches.
            var firstID = powerNameToPowerId.Where(i => i.Value.PowerId == oldChip.PowerId && 
                    i.Value.Color == oldChip.Color).FirstOrDefault().Key;

            if (firstID == null)
            {
                // Falls back to the first chip name; First() throws if there are no chip resources
                // at all.
                firstID = this.powerNameToPowerId.First().Key;
            }

            this.powerDropdown.SetDrodownValue(firstID);
        }
    }

    private void PopulatePowerDropdownWithValues()
    {
        var chips = MonoService<ContentAssistant>.Instance.GetResourcesWithComponent<Chip>();
        this.powerNameToPowerId.Clear();

        foreach (var chip in chips)
        {
            var name = chip.name;
            // Add throws on a duplicate key, so chip resource names must be unique.
            this.powerNameToPowerId.Add(name, chip);
        }
        this.powerDropdown.PopulateDropdownWithValues(this.powerNameToPowerId.Select(i => i.Key));
    }

        private void SubscribeEvents()
        {
            this.powerDropdown.onValueChanged.AddListener((a) => this.Save());
            this.spawnToggle.onValueChanged.AddListener((a) => this.Save());
            // Only the weight box routes through the shared-weight copy; every other control saves
            // the whole row directly.
            this.weightInput.onEndEdit.AddListener((a) => this.CheckSharedWeightAndSave());
            this.minOnBoardInput.onEndEdit.AddListener((a) => this.Save());
            this.maxOnBoardInput.onEndEdit.AddListener((a) => this.Save());
            this.moveIntervalInput.onEndEdit.AddListener((a) => this.Save());
            this.maxMovesInput.onEndEdit.AddListener((a) => this.Save());
            this.totalInput.onEndEdit.AddListener((a) => this.Save());
            this.maxSpawnPerMoveInput.onEndEdit.AddListener((a) => this.Save());
            this.requireTopSpawning.onValueChanged.AddListener((a) => this.Save());
        }

        private void UnsubscribeEvents()
        {
            // Clearing the listeners pairs with SubscribeEvents, so a later Set does not stack a
            // second Save per event.
            this.powerDropdown.onValueChanged.RemoveAllListeners();
            this.spawnToggle.onValueChanged.RemoveAllListeners();
            this.weightInput.onEndEdit.RemoveAllListeners();
            this.minOnBoardInput.onEndEdit.RemoveAllListeners();
            this.maxOnBoardInput.onEndEdit.RemoveAllListeners();
            this.moveIntervalInput.onEndEdit.RemoveAllListeners();
            this.maxMovesInput.onEndEdit.RemoveAllListeners();
            this.totalInput.onEndEdit.RemoveAllListeners();
            this.maxSpawnPerMoveInput.onEndEdit.RemoveAllListeners();
            this.requireTopSpawning.onValueChanged.RemoveAllListeners();
        }
}
