/// <summary>A level starts: the level, its version, whether it was beaten before, plays on it and lives before the start.</summary>
public class LevelStartedEvent : ObviLiaEventMonitor
{
	public LevelStartedEvent() { EventName = "Level Started"; EventID = 1; }

	protected override void Setup(params object[] pars)
	{
		base.Setup(pars);
		var level = (LevelData)pars[0];
		var profile = ProfileAssistant.Instance.LocalProfile;
		Add("LevelNum", level.LevelNumber);
		Add("LevelVersion", level.ConfigVersion);
		Add("LevelAlreadyPassed", profile.GetIfLevelPreviouslyBeaten(level.LevelNumber));
		Add("NumGamesPlayed", profile.GetGamesPlayedOnLevel(level.LevelNumber));
		Add("lives_before", (int)pars[1]);
	}
}
