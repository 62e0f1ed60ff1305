/*
 * One row in a friend list: it holds the friend's key, name and portrait, shows an icon when
 * SetTBfriend is true, and reports toggle changes to InviteFriends.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FriendListItem : MonoBehaviour
{
    public string fbKey="unknown";

    public TextMeshProUGUI nameField;
    public Image portraitImage;
    public Toggle toggle;
    public bool TBfriend;
    public Image backGroundImage;
    public GameObject TB_friendIcon;
    public Color TB_friend_backgroundColor = Color.white;

   public void SetTBfriend(bool fr)
    {
        TBfriend = fr;
        if (TB_friendIcon != null)
        {
            TB_friendIcon.SetActive(fr);
        }
    }

    public void OnToggleFriend()
    {
        //a frs click might be actually destrying us
        if(this.gameObject==null)
        {return;}

        // A change is passed on only while ignoreTogglesCount is zero; any nonzero count drops it.
        if (InviteFriends.Instance.ignoreTogglesCount == 0)
        {
            InviteFriends.Instance.OnOneFriendToggleChanged(this);
        }
    }

}
