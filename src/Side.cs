using System;

[Serializable]
public enum Side
{
	/// <summary>
	/// Bottom is declared after Null but is still 0, so the default value of a Side is Bottom, not
	/// Null.
	/// </summary>
	Null = 4,
	Bottom = 0,
	Left,
	Top,
	Right,
    TopRight,
    TopLeft,
    BottomRight,
    BottomLeft
}
