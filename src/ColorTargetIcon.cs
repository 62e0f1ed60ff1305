/*
 * Activates the child icons whose names match target ids in the selected level's boards, in
 * descending PriorityTag order. The first one activated supplies mainTarget. Children are indexed
 * by name once. A child named Collection is also registered under six colour names, so all colour
 * targets share that icon. Reading mainTarget reruns the full refresh.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class ColorTargetIcon : MonoBehaviour
{
	private NiceDictionary<string, GameObject> _items = new NiceDictionary<string, GameObject>();

	public bool LimitToOne;

	private TargetData _mainTarget;

	public TargetData mainTarget
	{
		get
		{
			Initialize();
			return _mainTarget;
		}
	}

	private void Initialize()
	{
		if (_items == null || _items.Count == 0)
		{
			_items = new NiceDictionary<string, GameObject>();
			for (int i = 0; i < base.transform.childCount; i++)
			{
				Transform child = base.transform.GetChild(i);
				_items.Add(child.name, child.gameObject);
				if (child.name == "Collection")
				{
					_items.Add("Red", child.gameObject);
					_items.Add("Yellow", child.gameObject);
					_items.Add("Blue", child.gameObject);
					_items.Add("Green", child.gameObject);
					_items.Add("Orange", child.gameObject);
					_items.Add("Purple", child.gameObject);
				}
			}
		}
		// All icons are switched off first so icons from an earlier level do not stay visible.
		SetActiveAll(false);
		UpdateTargetIcon();
	}

	private void OnEnable()
	{
		Initialize();
	}

	public void UpdateTargetIcon()
	{
		if (Level.Selected == null)
		{
			return;
		}
		_mainTarget = null;
		List<ColorTargetGroup> list = new List<ColorTargetGroup>();
		foreach (BoardData board in Level.Selected.Boards)
		{
			foreach (TargetData target in board.Targets)
			{
				// Targets without a matching child get no icon.
				if (_items.ContainsKey(target.TargetId))
				{
					list.Add(new ColorTargetGroup(_items[target.TargetId], target));
				}
			}
		}
		// GetOrAddComponent attaches a PriorityTag when none exists. For example, icons tagged 3
		// and 1 activate in that order, and with LimitToOne only the first is shown.
		foreach (ColorTargetGroup item in from i in list
			orderby i.go.GetOrAddComponent<PriorityTag>().Value descending
			select i)
		{
			item.go.SetActive(true);
			if (_mainTarget == null)
			{
				_mainTarget = item.target;
			}
			if (LimitToOne)
			{
				break;
			}
		}
	}

	public void SetActiveAll(bool isActive)
	{
		foreach (KeyValuePair<string, GameObject> item in _items)
		{
			item.Value.SetActive(isActive);
		}
	}

    /// <summary>
    /// Pairs an icon object with its target so the two can be sorted together.
    /// </summary>
    private class ColorTargetGroup
    {
        public GameObject go;
        public TargetData target;

        public ColorTargetGroup(GameObject g, TargetData t)
        {
            go = g;
            target = t;
        }
    }
}
