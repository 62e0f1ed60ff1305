using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Scenario step that shows the pooled TutorialPopup: a character and a line, handed to it through the scenario's temp
/// data. With BlockNextStep the player dismisses it and the scenario waits for that; otherwise the scenario goes on and
/// the popup leaves when a step is done ("TutorialStepDone").
/// </summary>
[Serializable]
public class TutorialPopupData : ScenarioData
{
	public string CharacterName = string.Empty;
	public string LocalizationText = string.Empty;
	public bool BlockNextStep;

	public override IEnumerator Execute(CutSceneManager target)
	{
		if (target.skipped)
			yield break;
		target._scenarioTempData["CharacterName"] = CharacterName;
		target._scenarioTempData["LocalizationText"] = LocalizationText;
		target._scenarioTempData["BlockNextStep"] = BlockNextStep;
		var popup = ObjectPoolManagerExtension.Retrieve("TutorialPopup");
		while (BlockNextStep && popup.activeSelf && !target.skipped)
			yield return null;
	}
}
