/*
 * On enable, shows all direct children when the active level's limitation is listed in
 * visibleMask, and hides them otherwise or when no board is active. It refreshes only on enable.
 */
using SharedCore;
using UnityEngine;

public class LimitationMask : MonoBehaviour
{
  public Limitation[] visibleMask;

  void OnEnable()
  {
    Refresh();
  }

  private void Refresh()
  {
    if (Board.Active == null)
    {
      SetVisible(false);
      return;
    }

    var showMask = false;
    foreach (var limitation in visibleMask)
    {
      if (limitation == Board.Active.Level.Limitation)
      {
        showMask = true;
        break;
      }
    }
    SetVisible(showMask);

  }

  private void SetVisible(bool v)
  {
    foreach (Transform child in transform)
    {
      child.gameObject.SetActive(v);
    }
  }
}
