using System.Collections;

/// <summary>
/// Tutorial step that darkens the screen around what later steps highlight. It waits for the
/// board to settle first, unless IgnoreBoardSettleWait is set (the boost screen sets it while it
/// shows, since the board is not in play then).
/// </summary>
public class AddDarkenerBehaviour : ScenarioBehaviour
{
	public static bool IgnoreBoardSettleWait;

	public override IEnumerator Run(ScenarioData input)
	{
		if (cutSceneManager.skipped)
			yield break;
		if (!IgnoreBoardSettleWait && Board.Active)
			yield return StartCoroutine(Utils.WaitFor(Board.Active.GetIsSettled));
		Darkener.m.ActivateDarkener(true);
	}
}
