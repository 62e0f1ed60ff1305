/*
 * PopupName defaults to the GameObject's name; closing hides the popup named by the caller's
 * argument.
 */
using UnityEngine;

public class GenericStorePopup : MonoBehaviour
{
    public string PopupName;

    private void Awake()
    {
        if (string.IsNullOrEmpty(PopupName))
        {
            PopupName = transform.name;
        }
    }

    public void OnCloseStorePopup(string popupName)
    {
        MonoService<UIAssistant>.Instance.HidePopup(popupName, false);
    }
}
