using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A marker for the screen darkener that holds settings only and has no behaviour of its own.
/// </summary>
public class SkipDarkenerChild : MonoBehaviour
{
    public bool HighlightAnywayDoNotSkip = false;
    public List<GameObject> objectsToInclude;

    // This limits the scope of this, because it works in FriendsListTB, InviteFriendsPopup and Leaderboardpopup, but when making it work everywhere,
    // the Facebook Login page got darkened. #BugWaste.
    public bool OnlyDisableUpdateIfOnParent = true;
}
