/// <summary>The page to send gold to and claim gold from friends (its content is GoldGiftScreen).</summary>
public class SendReceiveGoldPopup : CPanel
{
}
