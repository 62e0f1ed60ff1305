/// <summary>The first Facebook login on this device: where its reward came from and the gold it changed.</summary>
public class FacebookLoginEvent : ObviLiaEventMonitor
{
	public FacebookLoginEvent() { EventName = "Facebook Login"; EventID = 7; }

	protected override void Setup(params object[] pars)
	{
		base.Setup(pars);
		Add("reward source", (int)pars[0]);
		Add("reward_change", (int)pars[1]);
	}

	protected override void BreakDown()
	{
		// Sent once per device.
		UnityEngine.PlayerPrefs.SetInt("FACEBOOKEVENTSENT", 1);
	}
}
