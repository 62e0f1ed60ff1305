/*
 * Passes a pointer click to the base Button only when the timeout stamp has passed and no click
 * was already handled this frame.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// Button that has a delay between clicks to prevent rapid repeated clicks
public class TimeGatedButton : Button {
    protected bool _onPointerClickThisFrame;
    protected float _lastTimeClicked;

    public float ClickTimeout = 0.5f;

    protected override void OnEnable() {
        base.OnEnable();
        _lastTimeClicked = Time.realtimeSinceStartup;
    }

    protected virtual void LateUpdate() {
        _onPointerClickThisFrame = false;
    }

    public override void OnPointerClick(PointerEventData eventData) {
        if (!_onPointerClickThisFrame && CanClick()) {
            DoTimeout();
            _onPointerClickThisFrame = true;
            base.OnPointerClick(eventData);
        }
    }

    public bool CanClick() {
        return _lastTimeClicked < Time.realtimeSinceStartup;
    }

    /// <summary>
    /// Stores the earliest time a new click is allowed: with ClickTimeout 0.5 and the current time
    /// at 10.0, CanClick stays false until the time passes 10.5.
    /// </summary>
    public void DoTimeout() {
        _lastTimeClicked = ClickTimeout + Time.realtimeSinceStartup;
    }
}
