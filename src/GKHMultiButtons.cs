/*
 * Gives a group of GKBase buttons shared press feedback: a press on any one of them animates all
 * the buttons and all the overlays together. OnEnable hides each overlay and subscribes every
 * button's finger and tap events. OnDisable removes those subscriptions and stops any tweens on
 * every button and overlay. Taps are passed on through the onTap delegate with their tap count, so
 * one listener hears taps from any button in the group.
 */
using UnityEngine;
public delegate void TapEvent(GKBase gk, int tapCount);

public class GKHMultiButtons : MonoBehaviour {
    public bool pressed = false;
    public bool hideDefaultsOnTap = false;

    public GKBase[] buttons;
    public GKBase[] buttonsOver;
    public bool scale = true;

    /// <summary>
    /// Listener for taps from any button in the group; it is null until something subscribes, which
    /// OnTap checks before calling it.
    /// </summary>
    public TapEvent onTap;

	/// <summary>
	/// Virtual, so a subclass can override how taps are handled; the base version only forwards
	/// them to onTap.
	/// </summary>
	public virtual void OnTap(GKBase gk, int tapCount) {
			if (onTap != null) {
				onTap(gk,tapCount);
			}
	}
	
    void OnDisable() {
        foreach (GKBase button in buttons) {
            button.onFingerDown -= OnFingerDown;
            button.onFingerUp -= OnFingerUp;
            button.onFingerOut -= OnFingerUp;
            button.onTap -= OnTap;
        }
        // Stopping the tweens as well as unsubscribing means no fade or scale started by these
        // handlers keeps running while the component is disabled.
        foreach (GKBase button in buttons) {
            Tween.Stop(button);
        }
        foreach (GKBase overButton in buttonsOver) {
            Tween.Stop(overButton);
        }
    }

    void OnEnable() {
        if (buttonsOver != null) {
            foreach (GKBase overButton in buttonsOver) {
                overButton.opacity = 0;
            }
        }

        foreach (GKBase button in buttons) {
            button.onFingerDown += OnFingerDown;
            button.onFingerUp += OnFingerUp;
            button.onFingerOut += OnFingerUp;
            button.onTap += OnTap;
        }
    }

    /// <summary>
    /// The pressed GKBase is ignored: every button scales, and every overlay fades in, whichever
    /// one was touched.
    /// </summary>
    private void OnFingerDown(GKBase self) {
        if (scale) {
            foreach (GKBase button in buttons) {
                Tween.ScaleTo(button.transform, "x", 1.2f, "y", 1.2f, "time", 0.01f);
            }
        }

        if (buttonsOver != null) {
            if (hideDefaultsOnTap && buttons != null) {
                foreach (GKBase button in buttons) {
                    Tween.OpacityTo(button, "to", 0, "time", 0.01f);
                }
            }
            foreach (GKBase overButton in buttonsOver) {
                Tween.OpacityTo(overButton, "to", 1, "time", 0.01f, "activate", true);
            }
        }
    }
    /// <summary>
    /// Mirrors the press with a slower ease back: a 0.5-second tween after a 0.1-second delay on
    /// every button and overlay.
    /// </summary>
    private void OnFingerUp(GKBase self) {
        if (scale) {
            foreach (GKBase button in buttons) {
                Tween.ScaleTo(button, "x", 1, "y", 1, "time", 0.5f, "delay", 0.1f);
            }
        }

        if (buttonsOver != null) {
            if (hideDefaultsOnTap && buttons != null) {
                foreach (GKBase button in buttons) {
                    Tween.OpacityTo(button, "to", 1, "time", 0.5f, "delay", 0.1f);
                }
            }
            foreach (GKBase overButton in buttonsOver) {
                Tween.OpacityTo(overButton, "to", 0, "time", 0.5f, "delay", 0.1f, "activate", true);
            }
        }
    }
}
