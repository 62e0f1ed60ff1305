using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A button that does not suffer from multiple button presses. Only the first click is handled; further clicks are ignored until the button is disabled and enabled again.
/// </summary>
public class TriggeredButton : Button {
    protected bool isPressed;
    
    protected override void OnEnable() {
        base.OnEnable();
        // The flag is reset on both enable and disable, so only a disable/enable cycle rearms the
        // button.
        isPressed = false;
    }

    protected override void OnDisable() {
        base.OnDisable();
        isPressed = false;
    }

    public override void OnPointerClick(PointerEventData eventData) {
        if (!isPressed) {
            // The flag is set before listeners run, so a click raised from inside a listener is
            // ignored.
            isPressed = true;
            base.OnPointerClick(eventData);
        }
    }
}
