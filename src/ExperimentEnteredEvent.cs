/// <summary>The player entered an A/B experiment in one of its variants.</summary>
public class ExperimentEnteredEvent : ObviLiaEventMonitor
{
	public ExperimentEnteredEvent() { EventName = "Experiment Entered"; EventID = 5; }

	protected override void Setup(params object[] pars)
	{
		base.Setup(pars);
		Add("ExperimentID", (string)pars[0]);
		Add("ExperimentVariantID", (string)pars[1]);
	}
}
