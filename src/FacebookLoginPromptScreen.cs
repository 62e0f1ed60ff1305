/*
 * While enabled, a successful Facebook login closes the prompt page and shows the map; CloseScreen
 * can also be called directly.
 */
using UnityEngine;

public class FacebookLoginPromptScreen : MonoBehaviour
{
    private void OnEnable()
    {
        SharedCore.Messenger.AddListener("FacebookAssistant.OnFacebookLoginSuccess", CloseScreen);
    }

    private void OnDisable()
    {
        SharedCore.Messenger.RemoveListener("FacebookAssistant.OnFacebookLoginSuccess", CloseScreen);
    }

    public void CloseScreen()
    {
        MonoService<UIAssistant>.Instance.HidePage("FacebookLoginPrompt", false);
        MonoService<UIAssistant>.Instance.ShowMap(false);
    }
}
