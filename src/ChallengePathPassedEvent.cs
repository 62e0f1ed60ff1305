/// <summary>A region's challenge path was finished: which one, and lives and gold before and after its reward.</summary>
public class ChallengePathPassedEvent : ObviLiaEventMonitor
{
	public ChallengePathPassedEvent() { EventName = "Challenge Path Passed"; EventID = 16; }

	protected override void Setup(params object[] pars)
	{
		base.Setup(pars);
		var path = (ChallengePaths)pars[0];
		var profile = ProfileAssistant.Instance.LocalProfile;
		Add("ChallengePathID", path.ChallengeUniqueID);
		Add("lives_before", (int)pars[1]);
		Add("lives_after", profile["life"]);
		Add("currency_before", (int)pars[2]);
		Add("currency_after", profile.HardCurrencyAmount);
	}
}
