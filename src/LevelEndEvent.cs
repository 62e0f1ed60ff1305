/// <summary>How the last level played ended (sent when the next one starts).</summary>
public class LevelEndEvent : ObviLiaEventMonitor
{
	public LevelEndEvent() { EventName = "Level Ended"; EventID = 2; }

	protected override void Setup(params object[] pars)
	{
		base.Setup(pars);
		var level = (LevelData)pars[0];
		var profile = ProfileAssistant.Instance.LocalProfile;
		Add("LevelNum", level.LevelNumber);
		Add("LastLevelPlayed", profile.LastLevelPlayed);
		Add("Passed", profile.RecentLevelCompleted == PlayerProfile.LevelEndCondition.Win);
		Add("end_condition", profile.RecentLevelCompleted.ToString());
	}
}
