/*
 * Closing this popup returns the player to the map view.
 */
using UnityEngine;

public class CheryHouseLockedPopup : MonoBehaviour
{
    public void OnCloseToMap()
    {
		MonoService<UIAssistant>.Instance.ShowMap();
    }
}
