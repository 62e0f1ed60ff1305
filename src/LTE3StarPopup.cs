/*
 * Opens the three-star event page by name; its button returns to the previous page.
 */
using UnityEngine;

public class LTE3StarPopup : CPanel
{
    public static void Show()
    {
        MonoService<UIAssistant>.Instance.ShowPage("LTE3StarPopup");
    }

    public void OnButtoLetsGoClicked()
    {
        MonoService<UIAssistant>.Instance.ShowPreviousPage();
    }
}
