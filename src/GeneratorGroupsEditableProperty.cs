/*
 * Keeps the UI list of generator spawn-rule groups, with one SpawnRulesGroupItem row per group
 * held in a dictionary. Groups come in through SetItems or AddNewItem and leave through
 * DeleteItem. Disabling the object destroys every row and empties the dictionary.
 * GetSpawnRulesGroupList hands back clones of the groups for saving.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GeneratorGroupsEditableProperty : MonoBehaviour
{
	public Transform GroupList;
	public Transform GroupItemPrefab;
	
	Dictionary<SpawnRulesGroup, SpawnRulesGroupItem> spawnRules;

	private void Awake()
	{
		spawnRules = new Dictionary<SpawnRulesGroup, SpawnRulesGroupItem>();
		
	}

	void OnDisable()
	{
		if(spawnRules != null)
		{
			foreach(var rule in spawnRules)
			{
				GameObject.Destroy(rule.Value.gameObject);			
			}
			spawnRules.Clear();
		}
	}
	
	public void SetItems(List<SpawnRulesGroup> srgList)
	{
		foreach(var srg in srgList)
		{
			AddItem(srg);
		}
	}
	
	public void DeleteItem(SpawnRulesGroup srg)
	{
		if(spawnRules.ContainsKey(srg))
		{
			Destroy(spawnRules[srg].gameObject);
			spawnRules.Remove(srg);
		}
	}
	
	public void AddNewItem()
	{
		var newSrg = new SpawnRulesGroup(true);
		// The new id is one above the highest existing id, so with ids 0 and 2 the new group gets
		// 3. An empty list starts at 0.
		newSrg.id = spawnRules.Count == 0 ? 0 : spawnRules.Select(i => i.Key).Max(i => i.id) + 1;
		AddItem(newSrg);
	}
	
	public List<SpawnRulesGroup> GetSpawnRulesGroupList()
	{
		// Clones let the caller keep the groups apart from the ones still being edited here.
		return spawnRules.Select(i => i.Key.Clone()).ToList();
	}
	
	private void AddItem(SpawnRulesGroup spwnRulesGroup)
	{
		// A group that is already a key gets no second row.
		if(!spawnRules.ContainsKey(spwnRulesGroup))
		{
			var newItem = Instantiate<Transform>(GroupItemPrefab);
			newItem.SetParent(GroupList);
			// Each new row goes in at sibling index 1, so it sits second under GroupList.
			newItem.SetSiblingIndex(1);
			SpawnRulesGroupItem srgItem = newItem.GetComponent<SpawnRulesGroupItem>();
			srgItem.Set(this, spwnRulesGroup);
			spawnRules[spwnRulesGroup] = srgItem;
		}
	}
}
