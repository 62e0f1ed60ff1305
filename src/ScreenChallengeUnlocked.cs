using System;

/// <summary>
/// The "ChallengeUnlocked" page; OnCloseCallback runs once when the page closes.
/// </summary>
public class ScreenChallengeUnlocked : CPanel
{
    public static Action OnCloseCallback;

    protected override void OnDisable()
    {
        base.OnDisable();
        var callback = OnCloseCallback;
        OnCloseCallback = null;
        if (callback != null)
        {
            callback();
        }
    }
}
