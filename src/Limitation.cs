/// <summary>
/// What ends a level: running out of moves, running out of time, or a score goal. The values are
/// stored in level files.
/// </summary>
public enum Limitation
{
	Moves,
	Time,
	Score
}
