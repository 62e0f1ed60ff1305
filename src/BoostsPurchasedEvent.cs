/// <summary>Boosts bought with gold: which, how many, for how much.</summary>
public class BoostsPurchasedEvent : ObviLiaEventMonitor
{
	public BoostsPurchasedEvent() { EventName = "Boosts Purchased"; EventID = 9; }

	protected override void Setup(params object[] pars)
	{
		base.Setup(pars);
		Add("boost", pars[0].ToString());
		Add("amount", (int)pars[1]);
		Add("price", (int)pars[2]);
	}
}
