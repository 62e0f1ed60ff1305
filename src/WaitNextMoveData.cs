/*
 * Scenario entry that runs the WaitNextMoveBehaviour of the cut-scene manager and waits for it to
 * finish.
 */
using System.Collections;
using System;

[Serializable]
public class WaitNextMoveData : ScenarioData {
	public override IEnumerator Execute(CutSceneManager target)
	{
		yield return target.StartCoroutine(target.GetAction<WaitNextMoveBehaviour>().Run(this));
	}
}
