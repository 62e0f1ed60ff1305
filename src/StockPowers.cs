/// <summary>
/// Stock chip power ids. A three-match creates no power, so m3 is the plain chip like m0; m5 is
/// the colour bomb a five-match creates.
/// </summary>
public enum StockPowers
{
	m0 = 0,
	m3 = 0,
	m5 = 8
}
