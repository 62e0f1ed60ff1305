/// <summary>
/// A mix rule of the board: whether two chip types combine, in either order.
/// </summary>
public class Mix
{
	public readonly MixData Data;

	public int Priority { get { return Data.Priority; } }

	public Mix(MixData data)
	{
		Data = data;
	}

	public bool Matches(string chipTypeA, string chipTypeB)
	{
		return (Data.First == chipTypeA && Data.Second == chipTypeB) || (Data.First == chipTypeB && Data.Second == chipTypeA);
	}
}
