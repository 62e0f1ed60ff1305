/*
 * Scenario step that holds a list of int2 coordinates. Execute runs SetVaultTargetsBehaviour as a
 * coroutine on the CutSceneManager and waits for it to finish. SetupToolsEditorPanel builds one
 * editor panel per coordinate and wires the add and remove buttons, so coordinates and editorItems
 * grow and shrink together.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SRF;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class SetVaultTargetsData : ScenarioData
{
    /// <summary>
    /// This list is not saved; it is rebuilt each time the editor panel is set up.
    /// </summary>
    [NonSerialized]
    List<GameObject> editorItems;

    public override IEnumerator Execute(CutSceneManager target)
    {
        yield return target.StartCoroutine(target.GetAction<SetVaultTargetsBehaviour>().Run(this));
    }

    public override void SetupToolsEditorPanel(TutorialNode node, ToolsMenu editor)
    {
        // Create the editor panels
        editorItems = new List<GameObject>();
        // The node title drops "Data" from the type name, so "SetVaultTargetsData" becomes
        // "SetVaultTargets".
        node.Initialize(GetType().ToString().Replace("Data", string.Empty), true);
        for (int i = 0; i < coordinates.Count; i++)
        {
            AddCoordinateListEditorPanel(i, node, editor, coordinates, editorItems);
        }
        // Add and subtract list items with the UI
        node.add.onClick.AddListener(() => {
            // The index is read before the Add call, so it is the position of the new coordinate.
            var index = coordinates.Count;
            coordinates.Add(new int2());
            AddCoordinateListEditorPanel(index, node, editor, coordinates, editorItems);
        });
        node.remove.onClick.AddListener(() => {
            // Does nothing on an empty list. Otherwise it removes the last coordinate and destroys
            // the last panel.
            if (coordinates.Count > 0) {
                coordinates.PopLast();
                UnityEngine.Object.Destroy(editorItems.PopLast());
            }
        });
    }

    /// <summary>
    /// Always returns false, meaning the Unity editor panel made no change.
    /// </summary>
    public override bool DrawUnityEditorPanel()
    {
        bool changed = false;
        return changed;
    }
    
    // Data
    public List<int2> coordinates = new List<int2>();
}
