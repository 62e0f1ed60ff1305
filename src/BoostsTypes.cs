/// <summary>
/// Eighteen boost kinds in three blocks of six; each block repeats the same six suffixes in the
/// same order, numbered implicitly from 0 to 17.
/// </summary>
public enum BoostsTypes
{
    ShootingStarBrecky,
    ShootingStarFrank,
    ShootingStarRudy,
    ShootingStarFritz,
    ShootingStarDozer,
    ShootingStarGrrreg,

    DoubleSuperfoodBrecky,
    DoubleSuperfoodFrank,
    DoubleSuperfoodRudy,
    DoubleSuperfoodFritz,
    DoubleSuperfoodDozer,
    DoubleSuperfoodGrrreg,

    MegafoodBrecky,
    MegafoodFrank,
    MegafoodRudy,
    MegafoodFritz,
    MegafoodDozer,
    MegafoodGrrreg
}
