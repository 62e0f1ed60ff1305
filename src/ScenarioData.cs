using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One step of a cut scene or tutorial, stored in level files by its type name ($type). Execute
/// runs the step on the CutSceneManager, usually through the step's ScenarioBehaviour
/// (target.GetAction&lt;T&gt;().Run(this)).
/// </summary>
[Serializable]
public abstract class ScenarioData
{
	public abstract IEnumerator Execute(CutSceneManager target);

	/// <summary>
	/// Fills the in-game tutorial editor's node for this step. A step without settings shows only
	/// its type name with "Data" removed.
	/// </summary>
	public virtual void SetupToolsEditorPanel(TutorialNode node, ToolsMenu editor)
	{
		node.Initialize(GetType().ToString().Replace("Data", string.Empty));
	}

	/// <summary>
	/// Draws the step's settings in the Unity editor and tells whether one changed; a step without
	/// settings changes nothing.
	/// </summary>
	public virtual bool DrawUnityEditorPanel()
	{
		return false;
	}

	/// <summary>
	/// Adds an x/y field pair under the node for coordinates[index]; an edit writes the parsed
	/// value back to the list. The field's object is appended to editorItems.
	/// </summary>
	protected void AddCoordinateListEditorPanel(int index, TutorialNode node, ToolsMenu editor, List<int2> coordinates, List<GameObject> editorItems)
	{
		var field = node.content.LoadFromPrefab(editor.TutorialInt2Prefab, string.Empty).GetComponent<TutorialInt2>();
		field.Initialize("Coordinate " + index + ": ", coordinates[index]);
		field.x.onValueChanged.AddListener(value => coordinates[index] = new int2(value.ToInt(), coordinates[index].y));
		field.y.onValueChanged.AddListener(value => coordinates[index] = new int2(coordinates[index].x, value.ToInt()));
		editorItems.Add(field.gameObject);
	}
}
