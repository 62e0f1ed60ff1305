/*
 * Closing shows the Map3D page and the map top bar page.
 */
using UnityEngine;

public class GenericPopup : MonoBehaviour
{
    public void OnCloseToMap()
    {
        MonoService<UIAssistant>.Instance.ShowPage("Map3D");
        MonoService<UIAssistant>.Instance.ShowPage("MapScreenTopBar");
    }
}
