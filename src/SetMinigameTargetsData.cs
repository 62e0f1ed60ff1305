using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scenario step that queues the board cells the character's minigames aim at first
/// (persistentData["PriorityTargets"], used up one entry at a time by the minigames and the
/// superfood tutorial). A board whose scenario holds only these steps has no real tutorial.
/// </summary>
[Serializable]
public class SetMinigameTargetsData : ScenarioData
{
	public List<int2> coordinates = new List<int2>();

	[NonSerialized]
	List<GameObject> editorItems;

	public override IEnumerator Execute(CutSceneManager target)
	{
		// A copy, so using up the targets leaves the level's data as it was.
		target.persistentData["PriorityTargets"] = new List<int2>(coordinates);
		yield break;
	}

	public override void SetupToolsEditorPanel(TutorialNode node, ToolsMenu editor)
	{
		editorItems = new List<GameObject>();
		node.Initialize(GetType().ToString().Replace("Data", string.Empty), true);
		for (int i = 0; i < coordinates.Count; i++)
			AddCoordinateListEditorPanel(i, node, editor, coordinates, editorItems);
		node.add.onClick.AddListener(() =>
		{
			coordinates.Add(new int2());
			AddCoordinateListEditorPanel(coordinates.Count - 1, node, editor, coordinates, editorItems);
		});
		node.remove.onClick.AddListener(() =>
		{
			if (coordinates.Count > 0)
			{
				coordinates.RemoveAt(coordinates.Count - 1);
				UnityEngine.Object.Destroy(editorItems[editorItems.Count - 1]);
				editorItems.RemoveAt(editorItems.Count - 1);
			}
		});
	}
}
