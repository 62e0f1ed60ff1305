/// <summary>A boost was used in a level.</summary>
public class BoostsConsumedEvent : ObviLiaEventMonitor
{
	public BoostsConsumedEvent() { EventName = "Boosts Consumed"; EventID = 10; }

	protected override void Setup(params object[] pars)
	{
		base.Setup(pars);
		// Expects the boost at pars[0] and a boxed int amount at pars[1]; fewer arguments or
		// another amount type throw.
		Add("boost", pars[0].ToString());
		Add("amount", (int)pars[1]);
		Add("LevelNum", ProfileAssistant.Instance.LocalProfile.SelectedLevel);
	}
}
