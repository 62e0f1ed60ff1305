using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Content of a character intro, loaded on demand by CharacterUnlock. Its close button hides the
/// intro page and hands back to CharacterUnlock (map input back on, the level dialog opens).
/// </summary>
public class CharacterIntroUI : MonoBehaviour
{
	public Button closeButton;

	public void Init()
	{
		closeButton.onClick.RemoveListener(Close);
		closeButton.onClick.AddListener(Close);
	}

	void Close()
	{
		closeButton.onClick.RemoveListener(Close);
		var unlock = CharacterUnlock.instance;
		MonoService<UIAssistant>.Instance.HidePopup(unlock.UIAssistantname, false);
		unlock.OnIntroMenuClosed();
	}
}
