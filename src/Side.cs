using System;

[Serializable]
public enum Side
{
	/// <summary>
	/// Bottom is declared after Null but is still 0, so the default value of a Side is Bottom, not
	/// Null. Null lies past the eight real sides so it never equals one of them.
	/// </summary>
	Null = 8,
	Bottom = 0,
	Left,
	Top,
	Right,
    TopRight,
    TopLeft,
    BottomRight,
    BottomLeft
}
