/// <summary>
/// Lets an object run a coroutine before the board settles, and gives it a blocking resolution
/// priority.
/// </summary>
public interface IBoardSettleBlocker
{
    System.Collections.IEnumerator PerformPreSettleOperation();

    int BlockingResolutionPriority { get; }
}
