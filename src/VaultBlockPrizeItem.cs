/*
 * Edits one prize in a UI row: a dropdown of every Chip resource by name and an amount field. Set
 * selects the chip matching the prize's power and color. Any later dropdown or amount change
 * writes the chosen chip's color and power plus the amount into the prize, then saves the owning
 * group row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class VaultBlockPrizeItem : MonoBehaviour
{
	[SerializeField] private Dropdown powerDropdown;
	private Dictionary<string, Chip> powerNameToPowerId = new Dictionary<string, Chip>();

	[SerializeField] private InputField amountInput;
	
	private VaultBlockPrize _prize;

	private Chip oldChip;
	private VaultBlockGroupItem _vaultBlockGroupItem;

	void OnDisable()
	{
		UnsubscribeEvents();
	}

	public void Set(VaultBlockGroupItem groupItem, VaultBlockPrize prize)
	{
		_prize = prize;

		_vaultBlockGroupItem = groupItem;
		
		// First needs a Chip resource with the prize's PowerId and ChipColor; with none it throws.
		var chip = MonoService<ContentAssistant>.Instance.GetResourcesWithComponent<Chip>().Where(chip1 => chip1.PowerId == _prize.PowerId && chip1.Color == _prize.ChipColor).First();
		
		UpdatePowerDropdown(chip, true);

		amountInput.text = prize.Amount.ToString();

		SubscribeEvents();
	}

	public void Save()
	{
		// An amount that does not parse becomes 0.
		Int32.TryParse(amountInput.text, out _prize.Amount);

		// The chip is found through the dropdown's caption text, which is the name key filled in
		// by PopulatePowerDropdownWithValues.
		_prize.ChipColor = powerNameToPowerId[powerDropdown.captionText.text].Color;
		_prize.PowerId = powerNameToPowerId[powerDropdown.captionText.text].PowerId;

		_vaultBlockGroupItem.Save();
	}

	public void Delete()
	{
		_vaultBlockGroupItem.DeleteItem(_prize);
	}

	void UpdatePowerDropdown(Chip newChip, bool firstTime = false)
	{
		if (oldChip != newChip || firstTime)
		{
			oldChip = newChip;
			PopulatePowerDropdownWithValues();

			// The list is refilled, then the entry matching the chip's power and color is
			// selected, falling back to the first entry when none matches.
			var chip = powerNameToPowerId.FirstOrDefault(i => i.Value.PowerId == oldChip.PowerId && i.Value.Color == oldChip.Color);
			
			var selected = chip.Key;

			if (selected == null)
			{
				selected = powerNameToPowerId.First().Key;
			}

			powerDropdown.SetDrodownValue(selected);
		}
	}

	void PopulatePowerDropdownWithValues()
	{
		var resourcesWithComponent = MonoService<ContentAssistant>.Instance.GetResourcesWithComponent<Chip>();

		powerNameToPowerId.Clear();
		
		foreach (var i in resourcesWithComponent)
		{
			var chipName = i.name;
			// Add throws on a repeated key, so chip resource names must be distinct.
			powerNameToPowerId.Add(chipName, i);
		}
		
		powerDropdown.PopulateDropdownWithValues(powerNameToPowerId.Select((i) => i.Key));
	}
	
	void SubscribeEvents()
	{
		powerDropdown.onValueChanged.AddListener((a) => Save());
		amountInput.onEndEdit.AddListener((a) => Save());
	}
	
	void UnsubscribeEvents()
	{
		powerDropdown.onValueChanged.RemoveAllListeners();
		amountInput.onEndEdit.RemoveAllListeners();
	}
}
