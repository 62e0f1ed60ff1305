/// <summary>
/// PowerIds of the norvedex (mega) food pieces. The donut is the megafood a boost spawns.
/// </summary>
public enum NorvedexChipId
{
	Donut = (int)SuperfoodAttribute.ChipType.NorvedexFood
}
