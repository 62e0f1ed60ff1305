/*
 * Scenario entry that runs the UnlockBoardBehaviour of the cut-scene manager and waits for it to
 * finish.
 */
using System.Collections;
using System;

[Serializable]
public class UnlockBoardData : ScenarioData {
	public override IEnumerator Execute(CutSceneManager target)
	{
		yield return target.StartCoroutine(target.GetAction<UnlockBoardBehaviour>().Run(this));
	}
}
