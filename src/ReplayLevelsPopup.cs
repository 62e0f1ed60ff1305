using System;

/// <summary>
/// The "ReplayLevelsPopup" page, offered after a factory falls at level 11; its context is the Action its close calls
/// (the map's flow hides the page then).
/// </summary>
public class ReplayLevelsPopup : CPanel, ICpanelParametric
{
	Action _onClose;

	public void ShowScreen(params object[] input)
	{
		_onClose = (Action)input[0];
	}

	public void OnClose()
	{
		var onClose = _onClose;
		_onClose = null;
		if (onClose != null)
			onClose();
	}
}
