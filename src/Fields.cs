/// <summary>
/// chipType names of the special pieces whose look is cloned from their plain base chip.
/// </summary>
public static class Fields
{
	public const string MediumColorLine = "MediumColorLine";
	public const string PowerColorLine = "PowerColorLine";
	public const string SuperFoodString = nameof(SuperfoodAttribute.ChipType.SuperFood);
	public const string MTLString = nameof(SuperfoodAttribute.ChipType.MTL);
	public const string M4V = nameof(SuperfoodAttribute.ChipType.M4V);
	public const string M4H = nameof(SuperfoodAttribute.ChipType.M4H);
}
