/// <summary>
/// A test session's time-length input and its move-count and check-result output.
/// </summary>
public struct TestSessionInParams
{
    public int TimeLength;    
}

public struct TestSessionOutParams
{
    public int MoveCountUsingSmartSwap;
    public bool AllChecksValid;
}
