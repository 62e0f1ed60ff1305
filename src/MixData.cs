/// <summary>
/// Two special pieces (by chip type) that combine when swapped, and how valuable that is.
/// </summary>
public class MixData
{
	public string First;
	public string Second;
	public int Priority;

	public MixData(string first, string second, int priority)
	{
		First = first;
		Second = second;
		Priority = priority;
	}
}
