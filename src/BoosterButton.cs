using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// An in-level booster (spoon, hand) on its page: a click opens the booster's page when the
/// profile holds a charge of it and the board is settled; on the booster's own page, a click leaves
/// it for the field with its pause button. The page's BoosterCut or BoosterSwitch spends the charge
/// once the player has used it, and nothing when the page is left before.
/// </summary>
public class BoosterButton : MonoBehaviour, IPointerClickHandler
{
	public string boosterName;
	public string pageName;

	public void OnPointerClick(PointerEventData eventData)
	{
		var session = MonoService<SessionAssistant>.Instance.CurrentSession;
		if (MonoService<UIAssistant>.Instance.GetCurrentPage() == pageName)
		{
			// Left as a back press leaves a page: not while the booster's animation plays.
			if (MonoService<Game>.Instance.backButtonEnabled)
				MonoService<UIAssistant>.Instance.UnPause();
		}
		else if (MonoService<ProfileAssistant>.Instance.LocalProfile[boosterName] > 0 && session && session.Board && session.Board.GetIsSettled())
		{
			MonoService<UIAssistant>.Instance.ShowPage(pageName);
		}
	}
}
