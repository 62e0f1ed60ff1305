/*
 * Edits one vault block group in a UI row: an id field plus one child prize row per prize. Every
 * change to the id, the prize set or a prize row calls Save, which writes the id back and rebuilds
 * the group's weighted prize list from the rows. The parent VaultBlockGroupsEditableProperty
 * creates this row and removes it through Delete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharedCore;
using UnityEngine;
using UnityEngine.UI;

public class VaultBlockGroupItem : MonoBehaviour
{
	[SerializeField] private InputField idInput;
	[SerializeField] public Transform VaultBlockPrizesList;
	[SerializeField] public Transform VaultBlockPrizeItemPrefab;

	private VaultBlockGroup _vaultBlockGroup;
	private VaultBlockGroupsEditableProperty _vaultBlockGroupsEditableProperty;
	

	/// <summary>
	/// Maps each prize to its row; the keys are what Save writes back.
	/// </summary>
	private Dictionary<VaultBlockPrize, VaultBlockPrizeItem> _prizes;
	
		
	void Awake()
	{
		_prizes = new Dictionary<VaultBlockPrize, VaultBlockPrizeItem>();
	}

		
	/// <summary>
	/// Destroying the rows and clearing the map lets a later Set rebuild them without duplicates.
	/// </summary>
	void OnDisable()
	{
		UnsubscribeEvents();
		foreach (var p in _prizes)
		{
			Destroy(p.Value.gameObject);
		}
		_prizes.Clear();
	}
		
	public void Set(VaultBlockGroupsEditableProperty mainParentScript, VaultBlockGroup vaultBlockData)
	{
		this._vaultBlockGroup = vaultBlockData;
		this._vaultBlockGroupsEditableProperty = mainParentScript;
		idInput.text = vaultBlockData.Id.ToString();

		SetItems(vaultBlockData.Prizes.ToList());
		
		SubscribeEvents();
	}

	public void SetItems(List<VaultBlockPrize> pList)
	{
		foreach (var ps in pList)
		{
			AddItem(ps);
		}
	}

	public void DeleteItem(VaultBlockPrize psr)
	{
		// Save runs even when the prize has no row, so the group list is rebuilt either way.
		if (_prizes.ContainsKey(psr))
		{
			Destroy(_prizes[psr].gameObject);
			_prizes.Remove(psr);
		}
		
		Save();
	}

	public void AddNewItem()
	{
		VaultBlockPrize prize = new VaultBlockPrize(3);
		AddItem(prize);
	}
		
	public List<VaultBlockPrize> GetPrizesList()
	{
		return _prizes.Select(i => i.Key).ToList();
	}

		
	private void AddItem(VaultBlockPrize prize)
	{
		// A prize already in the map is ignored, so it never gets a second row; each prize that is
		// added saves the group at once.
		if (_prizes.ContainsKey(prize) == false)
		{
			Transform item = Instantiate(VaultBlockPrizeItemPrefab);
			item.SetParent(VaultBlockPrizesList);
			item.SetAsLastSibling();

			VaultBlockPrizeItem psRow = item.GetComponent<VaultBlockPrizeItem>();
			psRow.Set(this, prize);

			_prizes[prize] = psRow;

			Save();
		}
	}

	
	public void Save()
	{
		// TryParse writes 0 into Id when the text is not a whole number, e.g. "12a" gives 0.
		Int32.TryParse(idInput.text, out _vaultBlockGroup.Id);
		
		if (_vaultBlockGroup.Prizes != null)
			_vaultBlockGroup.Prizes.Clear();
			
		// Every prize goes back with weight 1, so after any edit all prizes in the group are
		// equally weighted.
		_vaultBlockGroup.Prizes = new WeightedProbabilityList<VaultBlockPrize>();

		foreach (var prizes in GetPrizesList())
		{
			_vaultBlockGroup.Prizes.Add(prizes, 1);
		}
	}
	
		
	void OnEditorModeValueChanged(int value)
	{
		Save();
	}

	public void Delete()
	{
		_vaultBlockGroupsEditableProperty.DeleteItem(_vaultBlockGroup);
	}


	void SubscribeEvents()
	{
		idInput.onEndEdit.AddListener((a) => Save());
	}

	void UnsubscribeEvents()
	{
		idInput.onEndEdit.RemoveAllListeners();
	}
}
