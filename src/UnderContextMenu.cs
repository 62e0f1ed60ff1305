/*
 * Passes the strength field's text to ToolsMenu as the level of its under data, for as long as
 * this menu is enabled.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UnderContextMenu : MonoBehaviour
{
	[SerializeField] private InputField strength;

	private static void UpdateLevel(string newValue)
	{
		// Each edit replaces underData with a fresh instance, so only Level carries over from this
		// menu.
		MonoService<ToolsMenu>.Instance.underData = new BoardData.UnderData();
		MonoService<ToolsMenu>.Instance.underData.Level = newValue.ToInt();
	}

	protected virtual void OnEnable()
	{
		strength.onValueChanged.AddListener(UpdateLevel);
	}

	protected virtual void OnDisable()
	{
		strength.onValueChanged.RemoveListener(UpdateLevel);
	}
}
