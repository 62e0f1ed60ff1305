using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// An in-level booster (spoon, hand) on its page: a click opens the booster's page when the
/// profile holds a charge of it and the board is settled. The page's BoosterCut or BoosterSwitch
/// spends the charge once the player has used it.
/// </summary>
public class BoosterButton : MonoBehaviour, IPointerClickHandler
{
	public string boosterName;
	public string pageName;

	public void OnPointerClick(PointerEventData eventData)
	{
		var session = MonoService<SessionAssistant>.Instance.CurrentSession;
		if (MonoService<ProfileAssistant>.Instance.LocalProfile[boosterName] > 0 && session && session.Board && session.Board.GetIsSettled())
		{
			MonoService<UIAssistant>.Instance.ShowPage(pageName);
		}
	}
}
