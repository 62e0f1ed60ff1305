/*
 * Deactivates its own object as soon as the Facebook SDK reports a logged-in user.
 */
using Facebook.Unity;
using UnityEngine;

public class FacebookButton : MonoBehaviour
{
    public void Update()
    {
        base.gameObject.SetActive(!FB.IsLoggedIn);
    }
}
