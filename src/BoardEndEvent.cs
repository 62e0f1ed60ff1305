/// <summary>A board of a level starts being played: the level and the board's place in it.</summary>
public class BoardEndEvent : ObviLiaEventMonitor
{
	public BoardEndEvent() { EventName = "Board Ended"; EventID = 3; }

	protected override void Setup(params object[] pars)
	{
		base.Setup(pars);
		var board = (Board)pars[0];
		Add("LevelNum", board.LevelNumber);
		Add("BoardNum", board.IndexInLevel);
		Add("BoardAlreadyPassed", ProfileAssistant.Instance.LocalProfile.GetIfBoardPreviouslyBeaten(board.LevelNumber, board.IndexInLevel));
	}
}
