/*
 * Adds press feedback to a GKBase. A finger down quickly scales the object to 1.2 and fades in an
 * optional overlay. A finger up or finger out eases both back over 0.5 seconds after a 0.1-second
 * delay. OnEnable fills in missing references, hides the overlay and subscribes the handlers, and
 * OnDisable unsubscribes them.
 */
using UnityEngine;


public class GKHButton : MonoBehaviour {
    public bool pressed = false;
    public bool hideDefaultOnTap = false;

    public GKBase button;
    public GKBase buttonOver;
    public bool scale = true;

    void OnDisable() {
        button.onFingerDown -= OnFingerDown;
        button.onFingerUp -= OnFingerUp;
        button.onFingerOut -= OnFingerUp;
    }

    void OnEnable() {
        // The child named "over" is searched for only when no button was assigned, so an overlay
        // set in the inspector is kept as it is.
        if (button == null) {
            button = this.gameObject.GetComponent<GKBase>();
            Transform overObj = this.transform.Find("over");
            if (overObj != null) {
                buttonOver = overObj.GetComponent<GKBase>();
            }
        }

        if (buttonOver != null) {
            // The overlay starts invisible every time the component is enabled.
            buttonOver.opacity = 0;
        }

        button.onFingerDown += OnFingerDown;
        button.onFingerUp += OnFingerUp;
        // Finger out uses the release handler too, so dragging off the button restores it just as
        // lifting the finger does.
        button.onFingerOut += OnFingerUp;
    }

    private void OnFingerDown(GKBase self) {
        if (scale) {
            Tween.ScaleTo(transform, "x", 1.2f, "y", 1.2f, "time", 0.01f);
        }

        if (buttonOver != null) {
            if (hideDefaultOnTap && button != null) {
                Tween.OpacityTo(button, "to", 0, "time", 0.01f);
            }
            Tween.OpacityTo(buttonOver, "to", 1, "time", 0.01f, "activate", true);
        }
    }
    private void OnFingerUp(GKBase self) {
        if (scale) {
            Tween.ScaleTo(transform, "x", 1, "y", 1, "time", 0.5f, "delay", 0.1f);
        }

        if (buttonOver != null) {
            if (hideDefaultOnTap && button != null) {
                Tween.OpacityTo(button, "to", 1, "time", 0.5f, "delay", 0.1f);
            }
            Tween.OpacityTo(buttonOver, "to", 0, "time", 0.5f, "delay", 0.1f, "activate", button != buttonOver);
        }
    }
}
