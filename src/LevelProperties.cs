/*
 * Fills the level settings dialog from the active board and writes the edits back. One frame after
 * enabling, it gathers the child editors and loads the board's targets, generator groups and
 * public LevelData fields into them. Save reverses this: it reads every editor, converts each text
 * to its field's type and assigns a deep clone of the result to the board's Data. Save relies on
 * that setup having found a board with data first.
 */
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using UnityEngine;
using SharedCore;

public class LevelProperties : MonoBehaviour
{
	EditableProperty[] props;
	TargetsEditableProperty targetProp;
	GeneratorGroupsEditableProperty groupsProp;
	BoardData boardData;

	void OnEnable()
	{
		StartCoroutine(InitializeLevelProperties());
	}
	
	IEnumerator InitializeLevelProperties()
	{
		// Waiting until the end of the frame gives the child editors time to exist before they are
		// searched for.
		yield return new WaitForEndOfFrame();
		props = GetComponentsInChildren<EditableProperty>();
		targetProp = GetComponentInChildren<TargetsEditableProperty>();
		groupsProp = GetComponentInChildren<GeneratorGroupsEditableProperty>();
		
		var board = MonoService<ToolsMenu>.Instance.board;
		if (board != null)
		{
			boardData = board.SrcData;
			if (boardData != null)
				SetValuesInDialog(boardData);
		}
		else
		{
			Debug.LogWarning("FIX me maybe");
		}
	}

	void SetValuesInDialog(BoardData bd)
	{
		boardData = bd;
		var fieldsType = typeof(LevelData);
		var fields = fieldsType.GetFields(BindingFlags.Public | BindingFlags.Instance);
		targetProp.SetItems(bd.Targets);
		// The editor gets clones of the generator groups, so edits reach the board only through
		// Save.
		groupsProp.SetItems(bd.GeneratorGroups.Select(x => x.Clone()).ToList());
		for(int i = 0; i < fields.Length; i++)
		{
			// LevelData fields with no editor of the same name are left out of the dialog.
			var prop = props.FirstOrDefault(item => string.Equals(item.paramName, fields[i].Name));
			if(prop != null)
			{
				var fieldValue = fields[i].GetValue(boardData.Level);
				// A null field value is passed on as null, so a dropdown falls back to its first
				// option.
				prop.SetValue(fieldValue != null ? fieldValue.ToString() : null);
			}
		}
	}

	public void Save()
	{	
		var fieldsType = typeof(LevelData);
		var fields = fieldsType.GetFields(BindingFlags.Public | BindingFlags.Instance);
		boardData.Targets = targetProp.GetTargetDataList();
		boardData.GeneratorGroups = groupsProp.GetSpawnRulesGroupList();
		foreach(var field in fields)
		{
			var prop = props.FirstOrDefault(item => string.Equals(item.paramName, field.Name));
			if(prop == null)
				continue;

			var converter = TypeDescriptor.GetConverter(field.FieldType);
			// Text the field's type converter cannot parse falls back to "0". For an int field,
			// "abc" is stored as 0. When "0" is not valid either, the field keeps its old value.
			if(converter.IsValid(prop.GetValue()))
			{
				var convertedValue = converter.ConvertFromString(prop.GetValue());
				field.SetValue(boardData.Level, convertedValue);
			}
			else if(converter.IsValid("0"))
			{
				field.SetValue(boardData.Level, converter.ConvertFromString("0"));
			}
		}
		// The board receives a deep clone, so later edits to boardData do not touch it.
		MonoService<ToolsMenu>.Instance.board.Data = (boardData.SerializedDeepClone());
	}
}
