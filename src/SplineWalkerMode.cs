/// <summary>
/// What a spline walker does at the end of its walk: Once stops exactly on the end point; Loop and
/// PingPong leave the walker where its last step took it.
/// </summary>
public enum SplineWalkerMode
{
    Once,
    Loop,
    PingPong
}
