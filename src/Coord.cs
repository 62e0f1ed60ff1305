using System;

/// <summary>
/// A board coordinate kept by reference in level data (teleport targets, tutorial targets).
/// </summary>
[Serializable]
public class Coord
{
	public int x;
	public int y;

	public Coord() { }

	public Coord(int x, int y)
	{
		this.x = x;
		this.y = y;
	}

	public override string ToString()
	{
		return x + "," + y;
	}
}
