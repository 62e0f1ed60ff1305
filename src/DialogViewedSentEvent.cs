/// <summary>A dialog's button was pressed: which kind of dialog.</summary>
public class DialogViewedSentEvent : ObviLiaEventMonitor
{
	public DialogViewedSentEvent() { EventName = "Dialog Viewed"; EventID = 11; }

	protected override void Setup(params object[] pars)
	{
		base.Setup(pars);
		Add("dialogue type", (int)pars[0]);
	}
}
