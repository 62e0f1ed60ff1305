/// <summary>
/// The "ClaimGoldPopup" page; RequestSource is where the gold request it answers came from.
/// </summary>
public class ClaimGoldPopup : CPanel
{
    public static FacebookRequestSentEvent.ERequestSource RequestSource = FacebookRequestSentEvent.ERequestSource.LAUNCH;
}
