/*
 * Scenario entry that runs the WaitClickBehaviour of the cut-scene manager and waits for it to
 * finish.
 */
using System.Collections;
using System;

[Serializable]
public class WaitClickData : ScenarioData {
	public override IEnumerator Execute(CutSceneManager target)
	{
		yield return target.StartCoroutine(target.GetAction<WaitClickBehaviour>().Run(this));
	}
}
