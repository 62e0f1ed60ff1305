/*
 * At start, hands this component's two clips to the AudioAssistant service as overrides for the
 * map and gameplay music, and logs an error when the service is absent.
 */
using UnityEngine;

public class AudioAssistantThemeLoader : MonoBehaviour
{
    public AudioClip MapMusic;
    public AudioClip GamePlayMusic;
    public void Start()
    {
        if (MonoService<AudioAssistant>.HasInstance() && MonoService<AudioAssistant>.Instance != null)
        {
            MonoService<AudioAssistant>.Instance.SetGamePlayMusicOverride(GamePlayMusic);
            MonoService<AudioAssistant>.Instance.SetMapMusicOverride(MapMusic);
        }
        else
        {
            Debug.LogError("[AudioAssistantThemeLoader] AudioAssistant.Instance is NULL");
        }
    }
}
