using System;
using System.Collections;

/// <summary>
/// Scenario step that darkens the screen around what the later steps highlight (AddDarkenerBehaviour).
/// </summary>
[Serializable]
public class AddDarkenerData : ScenarioData
{
	public override IEnumerator Execute(CutSceneManager target)
	{
		yield return target.StartCoroutine(target.GetAction<AddDarkenerBehaviour>().Run(this));
	}
}
