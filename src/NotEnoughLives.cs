/// <summary>The page shown when a level is started with no lives left.</summary>
public class NotEnoughLives : CPanel
{
}
