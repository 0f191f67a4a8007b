/*
 * Provides a base for popup alerts that slide between a hide position and a show position while a
 * dimming overlay fades in or out. Open builds background and frame objects from resource
 * textures, sets the static flags that block the environment and main-menu buttons, and starts the
 * tweens. Close and Hide reverse this, destroy the built backgrounds when their tween completes,
 * and deactivate the alert. While the shared open flag is set, Open does nothing, so Close or Hide
 * must run before another alert can open. Subclasses hook in through OnAwake and OnBeforeOpen, and
 * callers through the onOpen, onClose and onHide delegates.
 */
using System;
using UnityEngine;

public delegate void AlertCallback();

public class AlertBase : MonoBehaviour
{
  /// <summary>
  /// Shared by every alert: Open sets it, and Close and Hide clear it at their start rather than
  /// when their tweens finish.
  /// </summary>
  public static bool isOtherAlertOpen;
  /// <summary>
  /// Created on the first button click and then reused by all alerts, so click sounds are loaded
  /// onto this shared object rather than onto the alert itself.
  /// </summary>
  public static GameObject soundObject;
  public string slideSound = "Bundles/MainMenu/pop_up";
  public string btnClickSound = "Bundles/MainMenu/click";
  /// <summary>
  /// Set by taps on the close button or overlay, and reset to false by Open.
  /// </summary>
  protected bool closeClicked;
  public GKObject close;
  public GKObject pixel;
  public GKObject blockPixel;
  public string background;
  public string backgroundFrame;
  public Vector3 hidePosition;
  public Vector3 showPosition;
  /// <summary>
  /// Target of Hide, which differs from hidePosition, the target used by Awake and Close.
  /// </summary>
  public Vector3 tempHidePosition;
  /// <summary>
  /// Size of the background; the frame uses a size 1% larger.
  /// </summary>
  public Vector2 scale = new Vector2(1f, 1f);
  public bool pixelColliderEnabled = true;
  public Camera MainCamera;
  /// <summary>
  /// Duration of the overlay fade, while the slide itself always takes 0.5 seconds.
  /// </summary>
  public float moveTime;
  [HideInInspector]
  public bool isOpen;
  [HideInInspector]
  public static bool showGUIButtonsOnClose = true;
  [HideInInspector]
  public AlertCallback onClose;
  [HideInInspector]
  public AlertCallback onOpen;
  [HideInInspector]
  public AlertCallback onHide;
  protected GKObject gkbg;
  protected GKObject gkbg_frame;
  protected Texture2D texture;
  protected Texture2D texture_frame;
  /// <summary>
  /// When true, taps on the close button or overlay call Hide instead of Close.
  /// </summary>
  protected bool isHide;

  private void Awake()
  {
    // OnAwake runs before isHide is reset, so a value a subclass sets here is overwritten with
    // false.
    OnAwake();
    this.isHide = false;
    this.gameObject.transform.localPosition = this.hidePosition;
    if (this.close != null)
    {
      this.close.onTap += delegate(GKBase gkbase, int kind)
      {
        closeClicked = true;
        this.playBtnClickMusic();
        // Taps arriving while the alert is inactive set closeClicked but otherwise do nothing.
        if (gameObject.activeInHierarchy)
        {
          if (this.isHide)
          {
            this.Hide();
            return;
          }
          this.Close(null);
        }
      };
    }
    // The overlay tap behaves like the close button but plays no click sound.
    if (this.pixelColliderEnabled && pixel != null)
    {
      this.pixel.onTap += delegate(GKBase gkbase, int kind)
      {
        closeClicked = true;
        if (gameObject.activeInHierarchy)
        {
          if (this.isHide)
          {
            this.Hide();
            return;
          }
          this.Close(null);
        }
      };
    }
  }

  private void OnDestroy()
  {
    // Releases the textures loaded by Open.
    Resources.UnloadAsset(texture);
    Resources.UnloadAsset(texture_frame);
  }

  public void playBgMusic()
  {
    // An empty path turns the slide sound off; the sound is attached to the alert's own object.
    if (slideSound == string.Empty) return;
    CoreAudio audio = new CoreAudio();
    audio.AudioLoop = false;
    audio.Load(slideSound, this.gameObject, false);
    audio.Play();
  }
  
	public void playBtnClickMusic()
  {
    if (soundObject == null)
    {
      soundObject = new GameObject("AlertSoundObject");
    }
    if (btnClickSound == string.Empty) return;
    CoreAudio audio = new CoreAudio();
    audio.AudioLoop = false;
    audio.Load(btnClickSound, soundObject, false);
    audio.Play();
  }

  /// <summary>
  /// Close's cleanup is tied to the overlay fade of moveTime, not to the 0.5 second slide.
  /// </summary>
  public virtual void Close(Action action = null)
  {
    // Clearing the flags right away lets another alert open while this one is still sliding out.
    isOtherAlertOpen = false;
    if (MainMenu.mainMenu != null && showGUIButtonsOnClose)
    {
      MainMenu.mainMenu.ShowGUIButtons();
    }
    EnvironmentBase.isBlocked = false;
    Tween.MoveTo(new object[]
    {
      this.gameObject,
      "position",
      this.hidePosition,
      "time",
      0.5f
    });
    // Stopping first cancels a running fade, such as the one started by Open, before the fade-out
    // starts.
    Tween.Stop(this.pixel);
    Tween.OpacityTo(new object[]
    {
      this.pixel,
      "to",
      0f,
      "time",
      this.moveTime,
      "oncomplete",
      new TweenCallback(delegate()
      {
        // onClose runs before the backgrounds are destroyed and the alert is deactivated; the
        // caller's action runs last.
        isOpen = false;
        if (pixel != null)
        {
          CustomFunctions.SetActiveRecursively(pixel.gameObject, false);
        }
        if (this.onClose != null)
        {
          this.onClose.Invoke();
        }
        if (gkbg != null)
        {
          UnityEngine.Object.DestroyImmediate(gkbg.gameObject);
          gkbg = null;
        }
        if (gkbg_frame != null)
        {
          UnityEngine.Object.DestroyImmediate(gkbg_frame.gameObject);
          gkbg_frame = null;
        }
        CustomFunctions.SetActiveRecursively(gameObject, false);
        if (action != null)
        {
          action();
        }
      })
    });
    // The same slide sound plays on closing as on opening.
    this.playBgMusic();
  }
  
	/// <summary>
	/// Unlike Close, Hide does not fade the overlay, and its cleanup runs when the slide to
	/// tempHidePosition completes.
	/// </summary>
	public virtual void Hide()
  {
    EnvironmentBase.isBlocked = false;
    if (MainMenu.mainMenu != null && showGUIButtonsOnClose)
    {
      MainMenu.mainMenu.ShowGUIButtons();
    }
    Singleton<iOSBinding>.instance.Log("Hide " + this.gameObject.name + "\t" + tempHidePosition);
    AlertBase.isOtherAlertOpen = false;
    Tween.MoveTo(new object[]
    {
      this.gameObject,
      "position",
      this.tempHidePosition,
      "time",
      0.5f,
      "oncomplete",
      new TweenCallback(delegate()
      {
        isOpen = false;
        Singleton<iOSBinding>.instance.Log(string.Empty);
        if (this.onHide != null)
        {
          this.onHide.Invoke();
          Singleton<iOSBinding>.instance.Log("onHide != null");
        }
        if (gkbg != null)
        {
          UnityEngine.Object.DestroyImmediate(gkbg.gameObject);
          gkbg = null;
        }
        if (gkbg_frame != null)
        {
          UnityEngine.Object.DestroyImmediate(gkbg_frame.gameObject);
          gkbg_frame = null;
        }
        CustomFunctions.SetActiveRecursively(gameObject, false);
      })
    });
  }
  
	public virtual void Open(bool withPixel = true)
  {
    // A refused open returns silently, with no callback and no change to this alert.
    if (AlertBase.isOtherAlertOpen)
    {
      return;
    }
    this.OnBeforeOpen();
    this.closeClicked = false;
    if (MainMenu.mainMenu != null)
    {
      MainMenu.mainMenu.HideGUIButtons();
    }
    AlertBase.isOtherAlertOpen = true;
    EnvironmentBase.isBlocked = true;
    // A path that loads nothing leaves the texture null, and that background or frame is then
    // skipped.
    texture = Resources.Load(this.background) as Texture2D;
    texture_frame = Resources.Load(this.backgroundFrame) as Texture2D;
    float f = scale.x;
    float h = scale.y;
    // Only the alert named AlertWin is enlarged, by 20% on 3x2 and 16x9 screens: a scale of (1, 1)
    // becomes 1.2 by 1.2.
    if (this.name == "AlertWin") {
      if (ResolutionAdapter.resolution == ResolutionAdapter.Resolution.Screen3x2 || ResolutionAdapter.resolution == ResolutionAdapter.Resolution.Screen16x9){
        f *= 1.2f;
        h *= 1.2f;
      }
    }
    if (texture != null) {
      // A background left over from an earlier open is destroyed before a new one is built.
      if (gkbg != null) {
        UnityEngine.Object.DestroyImmediate(gkbg.gameObject);
        gkbg = null;
      }
      gkbg = GameKitChild.CreateMobileDicedObject(base.transform, "background", texture, GameKit.Anchor.CenterCenter, 1, 1, new float[]
      {
        f
      }, new float[]
      {
        h
      });
      gkbg.transform.localPosition = new Vector3(0, 0, 0);
      gkbg.transform.localScale = new Vector3(1, 1, 1);
      gkbg.gameObject.layer = LayerMask.NameToLayer("GUI");
      BoxCollider gkbgCollider = (BoxCollider) gkbg.gameObject.AddComponent(typeof(BoxCollider));
      gkbgCollider.enabled = true;
      gkbg.gameObject.SetActive(true);
    }
    if (texture_frame != null) {
      if (gkbg_frame != null) {
        UnityEngine.Object.DestroyImmediate(gkbg_frame.gameObject);
        gkbg_frame = null;
      }
      // Based on scale, not on the AlertWin-adjusted values: a scale of (1, 1) gives a frame of
      // 1.01 by 1.01.
      Vector2 s_frame = scale + scale * 0.01f;
      gkbg_frame = GameKitChild.CreateMobileDicedObject(base.transform, "backgroundFrame", texture_frame, GameKit.Anchor.CenterCenter, 1, 1, new float[]
      {
        s_frame.x
      }, new float[]
      {
        s_frame.y
      });
      // Offset by 0.1 on z from the background, which sits at z 0.
      gkbg_frame.transform.localPosition = new Vector3(0, 0, 0.1f);
      gkbg_frame.transform.localScale = new Vector3(1, 1, 1);
      gkbg_frame.gameObject.layer = LayerMask.NameToLayer("GUI");
      BoxCollider gkbgCollider_frame = (BoxCollider) gkbg_frame.gameObject.AddComponent(typeof(BoxCollider));
      gkbgCollider_frame.enabled = true;
      gkbg_frame.gameObject.SetActive(true);
    }
    // With withPixel false the overlay is not activated here, but the fade below is still started
    // on it.
    if (withPixel)
    {
      CustomFunctions.SetActiveRecursively(this.pixel.gameObject, true);
      this.pixel.opacity = 0;
    }
    CustomFunctions.SetActiveRecursively(this.gameObject, true);
    if (this.blockPixel != null)
    {
      // The block overlay starts hidden; blockScreen shows it.
      CustomFunctions.SetActiveRecursively(this.blockPixel.gameObject, false);
    }
    Tween.MoveTo(new object[]
    {
      this.gameObject,
      "position",
      this.showPosition,
      "time",
      0.5f
    });
    Tween.Stop(this.pixel);
    Tween.OpacityTo(new object[]
    {
      this.pixel,
      "to",
      0.7f,
      "time",
      this.moveTime
    });
    // onOpen fires at once, before the slide has finished.
    this.callOnOpen();
    this.playBgMusic();
  }
  
	protected void callOnOpen()
  {
    this.isOpen = true;
    if (this.onOpen != null)
    {
      this.onOpen.Invoke();
    }
  }
  
	protected void callOnClose()
  {
    if (this.onClose != null)
    {
      this.onClose.Invoke();
    }
  }
  
	/// <summary>
	/// Fades blockPixel in to full opacity, or out and then deactivates it, both over 0.3 seconds;
	/// this does nothing when blockPixel is null.
	/// </summary>
	public virtual void blockScreen(bool block)
  {
    Singleton<iOSBinding>.instance.Log("Block1: " + block + ". From " + name);
    if (this.blockPixel != null)
    {
      Singleton<iOSBinding>.instance.Log("Block2: " + block + ". From " + name);
      if (block)
      {
        this.blockPixel.opacity = 0;
        CustomFunctions.SetActiveRecursively(this.blockPixel.gameObject, true);
        Tween.Stop(this.blockPixel);
        Tween.OpacityTo(new object[]
        {
          this.blockPixel,
          "to",
          1,
          "time",
          0.3f
        });
        return;
      }
      Tween.Stop(this.blockPixel);
      Tween.OpacityTo(new object[]
      {
        this.blockPixel,
        "to",
        0,
        "time",
        0.3f,
        "oncomplete",
        new TweenCallback(delegate()
        {
          // Opacity is set to 0 again after the fade so the overlay is left fully transparent when
          // it is deactivated.
          this.blockPixel.opacity = 0;
          CustomFunctions.SetActiveRecursively(this.blockPixel.gameObject, false);
        })
      });
    }
  }
  
	public virtual void OnBeforeOpen()
  {
  }
  
	public virtual void OnAwake()
  {
  }
}
