/*
 * Runs a gift chest popup. SetCoins prepares it: it fades the scene music out and a looping intro
 * track in, routes taps on the close button, chest and dimming pixel to OnTapChest, and resets
 * both coin views. OnTapChest credits the gift and plays a chest squash animation, then
 * MoveAndAddCoins. That method flies a coin up and into the counter, updates the counter and
 * schedules ResetSound and Close by name. Close stops the intro track once the base close
 * finishes, and OnClose calls onSuccess.
 */
using System;
using UnityEngine;
using static GameKit;

public class AlertCristmassBonus : AlertBase
{
    public GKObject CloseButton;
    public AlertCallback onSuccess;
    public GKObject popUpCoin;
    public GKObject chest;
    public GKObject chestOpen;
    public string cristmasMusicPath;
    private AudioClip cristmasMusicSound;
    public CoinsView view;
    public CoinsView popUpCoinView;
    public float moveByY;
    public string coinsFallSound;
    public string chestOpenSound;
    protected CoreAudio soundCoin;
    protected bool isAuthOnLoad;
    private Vector3 pcInitPosition = new Vector3();
    /// <summary>
    /// One delegate instance is shared by three tap targets so it can be removed from each of them.
    /// </summary>
    private GKTapEvent onChestTap;
    private GKTapEvent parentPixelTapEvent;
    private int coinsToset;
    private AudioSource backgroundMusic;
    private AudioSource cristmasMusic;

    /// <summary>
    /// This and the next method are called by name from the iTween onupdate hashes below, so their
    /// names must match those strings.
    /// </summary>
    public void tweenBGVolumeCallBack(float newValue) {
   	    backgroundMusic.volume = newValue;
    }

    public void tweenCristmassVolumeCallBack(float newValue) {
   	    cristmasMusic.volume = newValue;
    }

    public void SetCoins(int coins) {
   	    this.onChestTap = new GKTapEvent(delegate(GKBase self, int tapCount) {
   		    this.OnTapChest();
   	    });
   	    // Looks up a scene object named backgroundMusic. If there is none, no scene fade happens
   	    // and ResetSound skips it too.
   	    GameObject gameObject = GameObject.Find("backgroundMusic");
   	    if (gameObject != null) {
   		    backgroundMusic = gameObject.GetComponent<AudioSource>();
   		    if (backgroundMusic != null) {
   			    iTween.ValueTo(this.gameObject, iTween.Hash(new object[] {
   				    "from",
   				    this.backgroundMusic.volume,
   				    "to",
   				    0f,
   				    "time",
   				    1f,
   				    "onupdatetarget",
   				    this.gameObject,
   				    "onupdate",
   				    "tweenBGVolumeCallBack",
   				    "easetype",
   				    iTween.EaseType.linear
   			    }));
   		    }
   	    }
   	    // The intro track starts silent and rises linearly over 1 s to the stored MusicVolume,
   	    // which defaults to 1.
   	    cristmasMusic = PlayIntroSound();
   	    cristmasMusic.volume = 0f;
   	    iTween.ValueTo(this.gameObject, iTween.Hash(new object[] {
   		    "from",
   		    cristmasMusic.volume,
   		    "to",
   		    Singleton<BookStorePrefs>.instance.GetFloat("MusicVolume", 1f),
   		    "time",
   		    1f,
   		    "onupdatetarget",
   		    this.gameObject,
   		    "onupdate",
   		    "tweenCristmassVolumeCallBack",
   		    "easetype",
   		    iTween.EaseType.linear
   	    }));
   	    onClose = (AlertCallback)Delegate.Combine(onClose, new AlertCallback(OnClose));
   	    GKBase closeButtonBase = this.CloseButton;
   	    closeButtonBase.onTap = (GKTapEvent)Delegate.Combine(closeButtonBase.onTap, this.onChestTap);
   	    GKBase chestBase = this.chest;
   	    chestBase.onTap = (GKTapEvent)Delegate.Combine(chestBase.onTap, this.onChestTap);
   	    // Clears every existing pixel tap handler so a tap outside the popup only opens the chest.
   	    this.pixel.onTap = null;
   	    GKBase pixelBase = this.pixel;
   	    pixelBase.onTap = (GKTapEvent)Delegate.Combine(pixelBase.onTap, this.onChestTap);
   	    // The amount the counter shows after the animation. popUpCoinView shows the same value,
   	    // while the main view starts at the current balance.
   	    this.coinsToset = coins;
   	    CustomFunctions.SetActiveRecursively(this.CloseButton.gameObject, true);
   	    pcInitPosition = popUpCoin.transform.localPosition;
   	    popUpCoinView.gameObject.SetActive(true);
   	    popUpCoinView.currentCoins = coins;
   	    view.currentCoins = Singleton<UserData>.instance.getCoins();
   	    // The pop-up coin starts hidden; the closed chest is visible and the open chest invisible.
   	    popUpCoin.opacity = 0f;
   	    popUpCoinView.setOpacityTo(0f, 0f, 0f, null);
   	    chest.opacity = 1f;
   	    chestOpen.opacity = 0f;
    }

    private void OnDisable() {
   	    // Removal uses a new delegate equal to the one SetCoins added.
   	    onClose = (AlertCallback)Delegate.Remove(onClose, new AlertCallback(OnClose));
   	    GKBase closeButtonBase = this.CloseButton;
   	    closeButtonBase.onTap = (GKTapEvent)Delegate.Remove(closeButtonBase.onTap, this.onChestTap);
   	    GKBase chestBase = this.chest;
   	    chestBase.onTap = (GKTapEvent)Delegate.Remove(chestBase.onTap, this.onChestTap);
   	    GKBase pixelBase = this.pixel;
   	    pixelBase.onTap = (GKTapEvent)Delegate.Remove(pixelBase.onTap, this.onChestTap);
    }

    protected void OnTapChest() {
   	    // Unhooks all three targets first so further taps can't restart the animation or credit
   	    // the gift twice.
   	    GKBase closeButtonBase = this.CloseButton;
   	    closeButtonBase.onTap = (GKTapEvent)Delegate.Remove(closeButtonBase.onTap, this.onChestTap);
   	    GKBase chestBase = this.chest;
   	    chestBase.onTap = (GKTapEvent)Delegate.Remove(chestBase.onTap, this.onChestTap);
   	    GKBase pixelBase = this.pixel;
   	    pixelBase.onTap = (GKTapEvent)Delegate.Remove(pixelBase.onTap, this.onChestTap);
   	    this.popUpCoin.transform.localPosition = pcInitPosition;
   	    float x = this.chest.transform.localScale.x;
   	    float y = this.chest.transform.localScale.y;
   	    // Credits a fixed 7000 coins and saves the received flag; this amount does not depend on
   	    // the value passed to SetCoins.
   	    Singleton<UserData>.instance.AddCoins(7000);
   	    Singleton<BookStorePrefs>.instance.SetInt("isCristmasBonusReceived", 1);
   	    Singleton<BookStorePrefs>.instance.Save();
   	    Singleton<Analytics>.instance.LogEvent("Get Gift", AnalyticsType.FLURRY | AnalyticsType.LOCALYTICS | AnalyticsType.GA);
   	    // Squash and stretch from the starting scale: 0.3 s to 70% width and 125% height, then
   	    // 0.15 s to 115% by 85%. The open chest is then swapped in with its sound and scaled back
   	    // over 0.3 s as the coin flight starts.
   	    Tween.ScaleTo(new object[] {
   		    this.chest,
   		    "x",
   		    0.7f * x,
   		    "y",
   		    1.25f * y,
   		    "time",
   		    0.3f,
   		    "oncomplete",
   		    new TweenCallback(delegate {
   			    Tween.ScaleTo(new object[] {
   				    this.chest,
   				    "x",
   				    1.15f * x,
   				    "y",
   				    0.85f * y,
   				    "time",
   				    0.15f,
   				    "oncomplete",
   				    new TweenCallback(delegate {
   					    if (this.soundCoin == null) {
   						    this.soundCoin = new CoreAudio();
   					    }
   					    this.soundCoin.Load(this.chestOpenSound, this.view.gameObject, false);
   					    this.soundCoin.AudioLoop = false;
   					    this.soundCoin.Play();
   					    this.chest.opacity = 0f;
   					    this.chestOpen.opacity = 1f;
   					    Tween.ScaleTo(new object[] {
   						    this.chest,
   						    "x",
   						    x,
   						    "y",
   						    y,
   						    "time",
   						    0.3f
   					    });
   					    this.MoveAndAddCoins();
   				    })
   			    });
   		    })
   	    });
    }

    protected void OnClose() {
   	    if (this.onSuccess != null) {
   		    this.onSuccess();
   	    }
    }

    /// <summary>
    /// Takes no parameters, which is what Invoke("Close") in MoveAndAddCoins calls. The intro track
    /// stops once the base close completes.
    /// </summary>
    private void Close() {
   	    base.Close(delegate {
   		    cristmasMusic.Stop();
   	    });
    }

    /// <summary>
    /// Fades the scene music back to MusicVolume and the intro track to 0, each over 1 s. It is
    /// scheduled at 2 s, so the intro fade ends at about 3 s, when Close runs.
    /// </summary>
    private void ResetSound() {
   	    if (backgroundMusic != null) {
   		    iTween.ValueTo(this.gameObject, iTween.Hash(new object[] {
   			    "from",
   			    this.backgroundMusic.volume,
   			    "to",
   			    Singleton<BookStorePrefs>.instance.GetFloat("MusicVolume", 1f),
   			    "time",
   			    1f,
   			    "onupdatetarget",
   			    this.gameObject,
   			    "onupdate",
   			    "tweenBGVolumeCallBack",
   			    "easetype",
   			    iTween.EaseType.linear
   		    }));
   	    }
   	    if (cristmasMusic != null) {
   		    iTween.ValueTo(this.gameObject, iTween.Hash(new object[] {
   			    "from",
   			    this.cristmasMusic.volume,
   			    "to",
   			    0f,
   			    "time",
   			    1f,
   			    "onupdatetarget",
   			    this.gameObject,
   			    "onupdate",
   			    "tweenCristmassVolumeCallBack",
   			    "easetype",
   			    iTween.EaseType.linear
   		    }));
   	    }
    }

    protected void MoveAndAddCoins() {
   	    popUpCoin.transform.localPosition = pcInitPosition;
   	    Vector3 pcInitScale = popUpCoin.transform.localScale;
   	    CustomFunctions.SetActiveRecursively(popUpCoin.gameObject, true);
   	    popUpCoinView.setOpacityTo(1f, 0.4f, 0f, null);
   	    Tween.OpacityTo(new object[] {
   		    this.popUpCoin,
   		    "to",
   		    1,
   		    "time",
   		    0.4f
   	    });
   	    Tween.ScaleTo(new object[] {
   		    this.popUpCoin,
   		    "x",
   		    1f,
   		    "y",
   		    1f,
   		    "time",
   		    0.4f
   	    });
   	    // The coin fades in and grows to scale 1 over 0.4 s while rising to moveByY over 0.8 s.
   	    // After a 0.8 s pause it shrinks back and flies to the counter's y at x 0 in 0.4 s, so the
   	    // counter updates about 2 s after the chest opens.
   	    Tween.MoveTo(new object[] {
   		    this.popUpCoin,
   		    "y",
   		    this.moveByY,
   		    "time",
   		    0.8f,
   		    "oncomplete",
   		    new TweenCallback(delegate {
   			    Tween.ScaleTo(new object[] {
   				    this.popUpCoin,
   				    "x",
   				    pcInitScale.x,
   				    "y",
   				    pcInitScale.y,
   				    "time",
   				    0.4f,
   				    "delay",
   				    0.8f
   			    });
   			    Tween.MoveTo(new object[] {
   				    this.popUpCoin,
   				    "y",
   				    this.view.coin.transform.localPosition.y,
   				    "x",
   				    0f,
   				    "time",
   				    0.4f,
   				    "delay",
   				    0.8f,
   				    "oncomplete",
   				    new TweenCallback(delegate {
   					    if (this.soundCoin == null) {
   						    this.soundCoin = new CoreAudio();
   					    }
   					    this.soundCoin.Load(this.coinsFallSound, this.view.gameObject, false);
   					    this.soundCoin.AudioLoop = false;
   					    this.soundCoin.Play();
   					    // The coin is hidden and its transform restored so a later run starts from
   					    // the same place.
   					    CustomFunctions.SetActiveRecursively(this.popUpCoin.gameObject, false);
   					    this.popUpCoin.transform.localScale = pcInitScale;
   					    this.popUpCoin.transform.localPosition = pcInitPosition;
   					    this.view.setCoins(this.coinsToset);
   					    // Both are called by method name, so Close and ResetSound must keep these
   					    // exact names.
   					    base.Invoke("Close", 3f);
   					    base.Invoke("ResetSound", 2f);
   				    })
   			    });
   		    })
   	    });
    }

    private AudioSource PlayIntroSound() {
   	    // The intro track plays from an AudioSource on the close button, which is added on first
   	    // use.
   	    if (this.CloseButton.gameObject.GetComponent<AudioSource>() == null) {
   		    this.CloseButton.gameObject.AddComponent<AudioSource>();
   	    }
   	    CloseButton.gameObject.audio.Stop();
   	    if (this.cristmasMusicSound != null) {
   		    // Releases the clip from an earlier SetCoins before loading it again.
   		    Singleton<AssetBundleManager2>.instance.UnloadResourceAsset(this.cristmasMusicSound);
   	    }
   	    this.cristmasMusicSound = (Singleton<AssetBundleManager2>.instance.LoadResouce(this.cristmasMusicPath) as AudioClip);
   	    CloseButton.gameObject.audio.audio.clip = this.cristmasMusicSound;
   	    CloseButton.gameObject.audio.playOnAwake = true;
   	    // Set to loop, so the track keeps playing until Close stops it.
   	    CloseButton.gameObject.audio.loop = true;
   	    CloseButton.gameObject.audio.audio.Play();
   	    return CloseButton.gameObject.audio;
    }
}
