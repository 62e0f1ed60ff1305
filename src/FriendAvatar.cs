/*
 * Shows a friend avatar whose portraits open on a tap and close on a second tap, on any tap
 * anywhere while open, or by themselves five seconds after opening. OnTapDown and the screen-wide
 * input check in Update both lead to OnAvatarTapped, which toggles the state and plays the
 * matching clip.
 */
using UnityEngine;


public class FriendAvatar : MonoBehaviour
{
    public SpriteRenderer[] portraits;
    public bool tappable;
    public Animation anim;
    public AnimationClip animOpen;
    public AnimationClip animClose;

    bool open = false;
    float closeTimer = 0;
    float tapTimer = 0;


    private bool IsClickable()
    {
            return true;
    }

    void Start()
	{
		if (anim == null)
		{
			anim = GetComponent<Animation>();
		}
	}

    void Update()
    {
        if (!tappable)
        {
            return;
        }

        // The auto-close countdown is armed only by an opening tap.
        if (closeTimer > 0)
        {
            closeTimer -= Time.deltaTime;

            if (closeTimer <= 0 && open)
            {
                open = !open;
                anim.Play(animClose.name);
            }
        }

        if (open)
        {
            // While open, a touch or click anywhere on screen counts, not just one on this avatar.
            if ((Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began) || Input.GetMouseButtonDown(0))
            {
                OnAvatarTapped();
            }
        }

        if (tapTimer > 0)
        {
            tapTimer -= Time.deltaTime;
        }
    }

    public void OnTapDown()
    {
        OnAvatarTapped();
    }

    public void OnAvatarTapped()
    {
        if (!tappable)
        {
            return;
        }

        if (!IsClickable())
        {
            return;
        }

        if (tapTimer > 0)
        {
            return;
        }

        // Taps within 0.2 s are ignored, so a tap that opens the avatar can't also close it
        // through the screen-wide check in Update in the same frame.
        tapTimer = 0.2f;

        if ((animOpen == null) || (animClose == null))
        {
            Log.Error("friend avatar is missing open or close animation");
            return;
        }

        closeTimer = 0;

        if (open)
        {
            open = !open;
            anim.Play(animClose.name);
        }
        else
        {
            open = !open;
            anim.Play(animOpen.name);

            closeTimer = 5f;
        }
    }
}
