/*
 * Closing hides the current page; enabling sets RegionsAssistant.IsSkipUpdateTrigger.
 */
using UnityEngine;

public class CheryHouseUnlockedPopup : MonoBehaviour
{
    public void OnCloseToMap()
    {
        MonoService<UIAssistant>.Instance.HideCurrentPage();
    }

    private void OnEnable ()
    {
        RegionsAssistant.IsSkipUpdateTrigger = true;
    }
}
