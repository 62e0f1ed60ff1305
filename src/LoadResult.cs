/// <summary>
/// Carries loaded text out of a coroutine, which can't return values.
/// </summary>
public class LoadResult
{
    public string text;
}
