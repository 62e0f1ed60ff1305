using System;
using UnityEngine;

/// <summary>
/// The "Store" page. Whoever opens it may pass an Action to run when the player leaves it (BoostPackage goes back to
/// its purchase); Close and the back key leave it.
/// </summary>
public class StoreScreen : CPanel, ICpanelParametric
{
	Action onBack;

	public void ShowScreen(params object[] input)
	{
		onBack = input[0] as Action;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		onBack = null;
	}

	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape) && MonoService<Game>.Instance.backButtonEnabled)
			CloseScreen();
	}

	public void CloseScreen()
	{
		var back = onBack;
		onBack = null;
		MonoService<UIAssistant>.Instance.HidePage("Store");
		if (back != null)
			back();
	}
}
