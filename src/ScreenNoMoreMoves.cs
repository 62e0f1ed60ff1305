/// <summary>
/// The "NoMoreMoves" page shown when a level runs out of moves.
/// </summary>
public class ScreenNoMoreMoves : CPanel
{
    /// <summary>Closes the page and goes on to the lose popup.</summary>
    public static void TransitionToLosePopup()
    {
        MonoService<UIAssistant>.Instance.HidePage("NoMoreMoves");
        MonoService<SessionAssistant>.Instance.ShowLosePopup();
    }
}
