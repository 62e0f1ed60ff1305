/*
 * Keeps an editable list of TargetData entries, each shown by a TargetItem made from a prefab
 * under TargetList. The dictionary holds one item per TargetData key, so adding an existing key
 * does nothing. Disabling the component destroys every item and empties the dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class TargetsEditableProperty : MonoBehaviour
{
    public Transform TargetList;
    public Transform TargetItemPrefab;

    private Dictionary<TargetData, TargetItem> targets;

    private void Awake()
    {
        targets = new Dictionary<TargetData, TargetItem>();
    }

    private void OnDisable()
    {
        if (targets != null)
        {
            foreach (var target in targets)
            {
                Destroy(target.Value.gameObject);                
            }

            targets.Clear();
        }
    }

    public void SetItems(List<TargetData> tdList)
    {
        foreach (var t in tdList)
        {
            AddItem(t);
        }
    }


    public void DeleteItem(TargetData td)
    {
        if (targets.ContainsKey(td))
        {
            GameObject.Destroy(targets[td].gameObject);
            targets.Remove(td);
        }
    }

    public void AddNewItem()
    {
        TargetData newTargetData = new TargetData();
        AddItem(newTargetData);
    }

    public List<TargetData> GetTargetDataList()
    {
        // Keys come back in dictionary enumeration order, which is not guaranteed to match the
        // order items were added.
        return targets.Select(i => i.Key).ToList();
    }

    private void AddItem(TargetData td)
    {
        if(!targets.ContainsKey(td))
        {
            var newb = Instantiate(TargetItemPrefab);
            newb.SetParent(TargetList);
            // Each new item is placed at sibling index 4 under TargetList.
            newb.SetSiblingIndex(4);

            var targetItem = newb.GetComponent<TargetItem>();
            targetItem.Set(this, td);

            targets[td] = targetItem;
        }
    }
}
