using System;

/// <summary>
/// A board cell position (x to the right, y down) or step.
/// </summary>
[Serializable]
public struct int2
{
	public int x;
	public int y;

	// The largest board is 18 by 18 (BoardData.MaxSize).
	private const int PreallocatedSize = 18;

	/// <summary>
	/// The positions of every cell of the largest board, made once: Preallocated[x, y].
	/// </summary>
	public static readonly int2[,] Preallocated = CreatePreallocated();

	public int2(int x, int y)
	{
		this.x = x;
		this.y = y;
	}

	private static int2[,] CreatePreallocated()
	{
		var cells = new int2[PreallocatedSize, PreallocatedSize];
		for (var x = 0; x < PreallocatedSize; x++)
		{
			for (var y = 0; y < PreallocatedSize; y++)
			{
				cells[x, y] = new int2(x, y);
			}
		}
		return cells;
	}

	public static int2 operator +(int2 a, int2 b)
	{
		return new int2(a.x + b.x, a.y + b.y);
	}
}
