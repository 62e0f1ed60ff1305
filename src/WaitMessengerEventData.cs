using System;
using System.Collections.Generic;
using System.Collections;
using SharedCore;
using UnityEngine;
using UnityEngine.Events;

#if UNITY_EDITOR
using UnityEditor;
#endif

[Serializable]
public class WaitMessengerEventData : ScenarioData
{
    public string eventName;

    [NonSerialized]
    private List<GameObject> editorItems = new List<GameObject>();

    public override IEnumerator Execute(CutSceneManager target)
    {
        yield return target.StartCoroutine(target.GetAction<WaitMessengerEventBehaviour>().Run(this));
    }

    public override void SetupToolsEditorPanel(TutorialNode node, ToolsMenu editor)
    {
        node.Initialize(GetType().ToString().Replace("Data", String.Empty), true);
        var inputField = node.content.LoadFromPrefab(editor.TutorialInputFieldPrefab, String.Empty).GetComponent<TutorialInputField>();
        inputField.Initialize("Event: ", eventName);
        inputField.field.onValueChanged.AddListener((value) =>
        {
            eventName = value;
        });
    }

    public override bool DrawUnityEditorPanel()
    {
        bool isDirty = false;

#if UNITY_EDITOR
        eventName = EditorGUILayout.TextField("Event Name", eventName);
#endif

        return isDirty;
    }

}
