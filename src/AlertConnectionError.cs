/*
 * A standalone connection error popup that handles its own open and close instead of deriving from
 * the alert base. Open activates the dimming pixel and the popup and builds the background from a
 * Resources texture. It then plays the slide sound, tweens the pixel to half opacity and slides
 * the popup to showPosition. The OK button plays a click, calls onSuccess and runs Close. Close
 * slides to hidePosition and fades the pixel out, and when the fade ends it deactivates both and
 * destroys the background.
 */
using System;
using static GameKit;
using UnityEngine;

public class AlertConnectionError : MonoBehaviour
{
    public GKObject pixel;
    public string background;
    public string titleShortName;
    public string textShortName;
    public string buttonShortName;

    public GKObject okButton;

    /// <summary>
    /// Target y values for the slide tweens; callers may overwrite them before Open.
    /// </summary>
    public float showPosition;
    public float hidePosition;

    public GKText title;
    public GKText text;
    public GKText button;

    public AlertErrorCallback onSuccess;
    public AlertErrorCallback onFailed;

    public string slideSound = "Bundles/MainMenu/pop_up";
    public string btnClickSound = "Bundles/MainMenu/click";

    private Texture2D texture;
    private GKObject gkbg;

    /// <summary>
    /// Shared by all instances and created on the first click, so the click sound plays on an
    /// object that Close does not deactivate.
    /// </summary>
    private static GameObject soundObject = null;

    private void OnDestroy() {
   	    // Releases the texture most recently loaded by Open.
   	    Resources.UnloadAsset(this.texture);
    }

    private void Start() {
   	    CoreText coreText = CoreText.sharedObject();
   	    title.text = coreText.getCurrentLocale(titleShortName);
   	    title.ForceUpdateMesh();
   	    text.text = coreText.getCurrentLocale(textShortName);
   	    text.ForceUpdateMesh();
   	    button.text = coreText.getCurrentLocale(buttonShortName);
   	    button.ForceUpdateMesh();
   	    GKBase okButtonBase = this.okButton;
   	    okButtonBase.onTap = (GKTapEvent)Delegate.Combine(okButtonBase.onTap, new GKTapEvent(delegate(GKBase self, int tapCount) {
   		    this.playBtnClickMusic();
   		    if (this.onSuccess != null) {
   			    this.onSuccess();
   		    }
   		    this.Close();
   	    }));
    }

    public void Open() {
   	    // Opacity is zeroed before activation so the pixel fades in from clear to 0.5.
   	    this.pixel.opacity = 0f;
   	    CustomFunctions.SetActiveRecursively(this.pixel.gameObject, true);
   	    CustomFunctions.SetActiveRecursively(base.gameObject, true);
   	    this.texture = (Resources.Load(this.background) as Texture2D);
   	    if (this.texture != null) {
   		    this.gkbg = GameKitChild.CreateMobileDicedObject(base.transform, "background", this.texture, GameKit.Anchor.CenterCenter, 1, 1, new float[] {
   			    1f
   		    }, new float[] {
   			    1f
   		    });
   		    this.gkbg.transform.localPosition = new Vector3(0f, 0f, 0f);
   		    // The background is squashed to 90% height and given a BoxCollider on the GUI layer.
   		    this.gkbg.transform.localScale = new Vector3(1f, 0.9f, 1f);
   		    this.gkbg.gameObject.layer = LayerMask.NameToLayer("GUI");
   		    BoxCollider boxCollider = this.gkbg.gameObject.AddComponent<BoxCollider>();
   		    boxCollider.enabled = true;
   		    this.gkbg.gameObject.SetActive(true);
   	    }
   	    this.playBgMusic();
   	    Tween.OpacityTo(new object[] {
   		    this.pixel,
   		    "time",
   		    0.5f,
   		    "to",
   		    0.5f
   	    });
   	    Tween.MoveTo(new object[] {
   		    base.gameObject,
   		    "time",
   		    0.5f,
   		    "y",
   		    this.showPosition
   	    });
    }

    public void Close() {
   	    this.playBgMusic();
   	    Tween.MoveTo(new object[] {
   		    base.gameObject,
   		    "time",
   		    0.5f,
   		    "y",
   		    this.hidePosition
   	    });
   	    Tween.OpacityTo(new object[] {
   		    this.pixel,
   		    "time",
   		    0.5f,
   		    "to",
   		    0,
   		    "oncomplete",
   		    new TweenCallback(delegate {
   			    // Deactivation and background removal wait for the 0.5 s fade to finish; the next
   			    // Open builds a new background.
   			    CustomFunctions.SetActiveRecursively(this.pixel.gameObject, false);
   			    CustomFunctions.SetActiveRecursively(base.gameObject, false);
   			    if (this.gkbg != null) {
   				    UnityEngine.Object.DestroyImmediate(this.gkbg.gameObject);
   			    }
   		    })
   	    });
    }

    protected void playBgMusic() {
   	    // Plays only when a slide sound path is set; both Open and Close use it.
   	    if (slideSound != string.Empty) {
   		    CoreAudio coreAudio = new CoreAudio();
   		    coreAudio.AudioLoop = false;
   		    coreAudio.Load(slideSound, base.gameObject, false);
   		    coreAudio.Play();
   	    }
    }

    public void playBtnClickMusic() {
   	    if (soundObject == null) {
   		    soundObject = new GameObject("AlertConnectionSoundObject");
   	    }
   	    if (btnClickSound != string.Empty) {
   		    CoreAudio coreAudio = new CoreAudio();
   		    coreAudio.AudioLoop = false;
   		    coreAudio.Load(btnClickSound, soundObject, false);
   		    coreAudio.Play();
   	    }
    }
}
