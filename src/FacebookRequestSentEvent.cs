/// <summary>Facebook requests sent: from where, what kind, and how many went to app and non-app friends.</summary>
public class FacebookRequestSentEvent : ObviLiaEventMonitor
{
	public enum ERequestSource { LAUNCH, MAP, ASKGOLD, LEADERBOARD }
	public enum ERequestType { INVITE }

	public FacebookRequestSentEvent() { EventName = "Facebook Request Sent"; EventID = 8; }

	protected override void Setup(params object[] pars)
	{
		base.Setup(pars);
		Add("gift source", (int)(ERequestSource)pars[0]);
		Add("gift type", (int)(ERequestType)pars[1]);
		Add("AppFbRequests", (int)pars[2]);
		Add("NonAppFbRequests", (int)pars[3]);
	}
}
