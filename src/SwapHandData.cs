using System;
using System.Collections;

/// <summary>
/// Scenario step that shows a hand swapping the chips at two board cells (SwapHandBehaviour).
/// With blockNextStep the scenario waits until the player has moved; otherwise the hand loops on
/// while the next steps run.
/// </summary>
[Serializable]
public class SwapHandData : ScenarioData
{
	public int2 coordinate1;
	public int2 coordinate2;
	public bool blockNextStep = true;

	public override IEnumerator Execute(CutSceneManager target)
	{
		yield return target.StartCoroutine(target.GetAction<SwapHandBehaviour>().Run(this));
	}
}
