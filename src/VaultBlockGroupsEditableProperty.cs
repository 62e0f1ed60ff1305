/*
 * Holds the list of vault block group rows, one VaultBlockGroupItem per group keyed by the group
 * object, and returns the groups through Clone when they are read back.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class VaultBlockGroupsEditableProperty : MonoBehaviour
{
	[SerializeField] public Transform GroupList;
	[SerializeField] public Transform GroupItemPrefab;
	
	private Dictionary<VaultBlockGroup, VaultBlockGroupItem> vaultBlocks;
	
	
	void Awake()
	{
		vaultBlocks = new Dictionary<VaultBlockGroup, VaultBlockGroupItem>();
	}

	void OnDisable()
	{
		if (vaultBlocks != null)
		{
			foreach (var psr in vaultBlocks)
			{
				Destroy(psr.Value.gameObject);
			}
			vaultBlocks.Clear();
		}
	}

	public void SetItems(List<VaultBlockGroup> srgList)
	{
		foreach (var ps in srgList)
		{
			AddItem(ps);
		}
	}

	public void DeleteItem(VaultBlockGroup srg)
	{
		if (vaultBlocks.ContainsKey(srg))
		{
			Destroy(vaultBlocks[srg].gameObject);
			
			vaultBlocks.Remove(srg);
		}
	}

	public void AddNewItem()
	{
		var newProperty = new VaultBlockGroup(true);

		// New ids follow the highest existing one, e.g. ids 0, 2 and 5 give 6; an empty list
		// starts at 0.
		newProperty.Id = vaultBlocks.Count == 0 ? 0 : vaultBlocks.Select(i => i.Key).Max(i => i.Id) + 1;

		AddItem(newProperty);
	}
	
		
	public List<VaultBlockGroup> GetVaultBlockProperties()
	{
		// Gives null when Awake has not yet created the map.
		return vaultBlocks?.Select(i => i.Key.Clone()).ToList();
	}
		
	private void AddItem(VaultBlockGroup vaultBlockGroup)
	{
		if (vaultBlocks.ContainsKey(vaultBlockGroup) == false)
		{
			Transform item = Instantiate(GroupItemPrefab);
			item.SetParent(GroupList);
			// Each new row takes sibling index 1, so the most recently added group shows second in
			// GroupList.
			item.SetSiblingIndex(1);

			VaultBlockGroupItem psRow = item.GetComponent<VaultBlockGroupItem>();
			psRow.Set(this, vaultBlockGroup);

			vaultBlocks[vaultBlockGroup] = psRow;
		}
	}
}
