/*
 * Drives one book tile on the main menu. Refresh loads the normal and hover textures for a
 * BookDescr in the current language, then rebuilds the tappable button, its status icon and its
 * glow. It also wires touch handlers that show the hover image and raise OnPressed. Show and Hide
 * are coroutines that play the frames array forward or backward while scaling the button between
 * buttonScale and 90% of it. The shared isHiden flag then decides which size and offsets every
 * later rebuild uses, and isAnimating blocks taps and overlapping animations until a frame
 * sequence ends. Loaded textures are returned to the asset bundle manager before each reload and
 * on destroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MainMenuBookItem : MonoBehaviour
{
    /// <summary>
    /// Frame objects stepped through one at a time by the show and hide animations; all of them are
    /// switched off on enable and after Show finishes.
    /// </summary>
    public GameObject[] frames;
    public event Action<BookDescr> OnPressed;
    [HideInInspector]
    public BookDescr bookDescr;

    private Texture2D normal;
    private Texture2D hover;

    public Texture2D lockIcon;
    public Texture2D downloadIcon;
    public Texture2D weeklyIcon;
    public Texture2D glow;

    public GKObject normalObj;
    public GKObject hoverObj;
    public GKObject glowObj;
    private GKObject lockIconGko;
    private GKObject downloadIconGko;
    private GKObject weeklyIconGko;

    /// <summary>
    /// True once the hide animation has completed; it selects the 90% size and offsets in every
    /// rebuild and blocks OnPressed.
    /// </summary>
    private bool isHiden = false;
    /// <summary>
    /// Set while a frame sequence runs, so a second AnimateToShow or AnimateToHide returns at once
    /// and taps are ignored.
    /// </summary>
    private bool isAnimating = false;

    private int startFrame = 0;
    private int endFrame = 0;

    private IEnumerator glowCoroutine;
    private Vector3 buttonScale = Vector3.zero;
    public static List<GKObject> glowsObjects = new List<GKObject>();

    private bool initTextures()
    {
        // Fixed size of the shown button, assigned here so Refresh, Show and Hide all scale from
        // the same value; the hidden size is this times 0.9.
        buttonScale = new Vector3(0.4748f, 0.7f, 1f);

        // Earlier textures go back to the manager first, so repeated refreshes do not keep old
        // loads alive.
        UnloadAssets();
        LanguagesManager  langManager = LanguagesManager.sharedObject();

        // Paths are prefixed with the current language folder; the method reports success only
        // when both textures loaded.
        normal = AssetBundleManager2.instance.LoadResouce(langManager.currentLanguage + "/" + bookDescr.iconPath) as Texture2D;
        hover = AssetBundleManager2.instance.LoadResouce(langManager.currentLanguage + "/" + bookDescr.hoverIconPath) as Texture2D;

        if (normal != null && hover != null)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Every frame starts hidden and isHiden is cleared, so an enabled tile begins in its shown
    /// layout.
    /// </summary>
    void OnEnable()
    {
        DeactivateFrames();
    }

    private void OnDestroy()
    {
        UnloadAssets();
    }

    private void DeactivateFrames()
    {
        foreach (GameObject frame in frames)
        {
            frame.SetActive(false);
        }

        isHiden = false;
    }

    private void UnloadAssets()
    {
        if (normal != null)
        {
            AssetBundleManager2.instance.UnloadResourceAsset(normal);
            normal = null;
        }

        if (hover != null)
        {
            AssetBundleManager2.instance.UnloadResourceAsset(hover);
            hover = null;
        }
    }

    /// <summary>
    /// Interpolates the local scale of player from its starting value to targetScale over time
    /// seconds, after an optional delay in seconds.
    /// </summary>
    IEnumerator Scale(float time, GameObject player, Vector3 targetScale, float delay = 0)
    {
        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }

        Vector3 originalScale = player.transform.localScale;
        float originalTime = time;

        while (time > 0f)
        {
            time -= Time.deltaTime;
            // time/originalTime falls from 1 toward 0; the last step can push it below 0, and
            // Vector3.Lerp clamps that, so the scale ends exactly on targetScale.
            player.transform.localScale = Vector3.Lerp(targetScale, originalScale, time / originalTime);
            yield return null;
        }
    }

    /// <summary>
    /// Plays frames from startFrame upward, turning each one on and the previous one off, with
    /// time/frames.Length seconds per frame; for 5 frames over 1 second each step lasts 0.2 s.
    /// </summary>
    IEnumerator AnimateToShow(float time)
    {
        if (!isAnimating)
        {
            isAnimating = true;
            int index = startFrame;
            int totalFramesCount = frames.Length;

            while (true)
            {
                if (index > 0)
                {
                    frames[index - 1].SetActive(false);
                }

                frames[index].SetActive(true);

                ++index;
                if (index >= totalFramesCount)
                {
                    index = startFrame;
                    // The last frame stays on for one more step before isHiden is cleared and
                    // isAnimating released.
                    yield return new WaitForSeconds(time / totalFramesCount);
                    isAnimating = false;
                    isHiden = false;
                    break;
                }

                yield return new WaitForSeconds(time / totalFramesCount);
            }
        }
    }

    /// <summary>
    /// Mirror of AnimateToShow: starts at the last frame and steps down to frame 0, which stays on,
    /// and sets isHiden when done.
    /// </summary>
    IEnumerator AnimateToHide(float time)
    {
        if (!isAnimating)
        {
            isAnimating = true;

            int totalFramesCount = frames.Length;
            int index = totalFramesCount - 1;

            while (true)
            {
                if (index < totalFramesCount - 1)
                {
                    frames[index + 1].SetActive(false);
                }

                frames[index].SetActive(true);

                --index;
                if (index < 0)
                {
                    index = 0;
                    yield return new WaitForSeconds(time / totalFramesCount);
                    isAnimating = false;
                    isHiden = true;
                    break;
                }

                yield return new WaitForSeconds(time / totalFramesCount);
            }
        }
    }

    public void Initialize(BookDescr book)
    {
        Refresh(book);
    }

    /// <summary>
    /// Endless pulse: each cycle fades glowObj in over half of time and out over the other half, so
    /// the caller has to stop the coroutine.
    /// </summary>
    public IEnumerator Glow(float time)
    {
        while (true)
        {
            yield return StartCoroutine(CustomFunctions.GlowIn(time / 2f, glowObj));
            yield return StartCoroutine(CustomFunctions.GlowOut(time / 2f, glowObj));
        }
    }

    /// <summary>
    /// Builds the glow under an empty holder that ends up under normalObj at z 0.05, so the glow
    /// moves, scales and is destroyed with the button. A hidden tile gets 0.5 * 1.242 = 0.621,
    /// which is the shown factor 0.69 times 0.9.
    /// </summary>
    private GKObject CreateGlow(string name, Texture2D texture)
    {
        GKObject glowObj = GameKitChild.CreateMobileObject(transform, name, texture, GameKit.Anchor.CenterCenter);

        GameObject newObj = new GameObject(name);
        newObj.transform.parent = this.transform;

        if (isHiden)
        {
            glowObj.transform.localScale *= 0.5f * 1.242f;
            newObj.transform.localPosition = Vector3.zero + new Vector3(0f, 0f, 0.05f);
        }
        else
        {
            glowObj.transform.localScale *= 0.69f;
            newObj.transform.localPosition = Vector3.zero + new Vector3(0f, 0f, 0.05f);
        }

        // The holder gets its local position under this transform first; setting parent keeps its
        // world position when it moves under normalObj.
        newObj.transform.parent = normalObj.transform;

        glowObj.transform.parent = newObj.transform;
        glowObj.transform.localPosition = Vector3.zero;

        return glowObj;
    }

    /// <summary>
    /// Uses the same holder pattern for a corner status icon at z -0.04. For a hidden tile both the
    /// scale and the offset are 0.9 of the shown ones: 0.7074561 * 0.9 ≈ 0.6367 and 1.231184 * 0.9
    /// ≈ 1.1081.
    /// </summary>
    private GKObject CreateIcon(string name, Texture2D texture)
    {
        GKObject iconObj = GameKitChild.CreateMobileObject(transform, name, texture, GameKit.Anchor.CenterCenter);

        GameObject newObj = new GameObject(name);
        newObj.transform.parent = this.transform;

        if (isHiden)
        {
            iconObj.transform.localScale *= 0.9f;
            newObj.transform.localPosition = new Vector3(0.63671046f, 1.1080656f, -0.04f);
        }
        else
        {
            newObj.transform.localPosition = new Vector3(0.7074561f, 1.231184f, -0.04f);
        }

        newObj.transform.parent = normalObj.transform;

        iconObj.transform.parent = newObj.transform;
        iconObj.transform.localPosition = Vector3.zero;

        return iconObj;
    }

    /// <summary>
    /// Destroys the holder of any earlier icon, then adds at most one new icon. The checks read the
    /// bookDescr field, which Refresh sets to the same book just before this call.
    /// </summary>
    private void SetLockIcon(BookDescr book)
    {
        if (lockIconGko != null)
        {
            Destroy(lockIconGko.transform.parent.gameObject);
            lockIconGko = null;
        }

        if (downloadIconGko != null)
        {
            Destroy(downloadIconGko.transform.parent.gameObject);
            downloadIconGko = null;
        }

        if (weeklyIconGko != null)
        {
            Destroy(weeklyIconGko.transform.parent.gameObject);
            weeklyIconGko = null;
        }

        if (bookDescr.isComingSoon || bookDescr.isStandAlone)
        {
            return;
        }

        // A paid book open this week gets the weekly icon, any other paid book gets the lock, and
        // a free book not yet downloaded gets the download icon; a free downloaded book gets none.
        if (bookDescr.isWeeklyOpen && !bookDescr.isFree)
        {
            weeklyIconGko = CreateIcon("weekly", weeklyIcon);
        }
        else if (!bookDescr.isFree)
        {
            lockIconGko = CreateIcon("lock", lockIcon);
        }
        else if (bookDescr.isFree && !bookDescr.isDownloaded)
        {
            downloadIconGko = CreateIcon("Download", downloadIcon);
        }
    }

    public void Refresh(BookDescr book)
    {
        bookDescr = book;

        // If either texture fails to load, nothing is rebuilt and the previous button, icon and
        // glow stay as they were.
        if (initTextures())
        {
            if (normalObj != null)
            {
                // Destroying the old button also removes its hover child and the icon and glow
                // holders parented under it, so the handlers below attach to a fresh object.
                Destroy(normalObj.gameObject);
                normalObj = null;
            }

            if (isHiden)
            {
                CreateButtton(transform, ref normalObj, ref hoverObj, this.gameObject.name, normal, hover, false, buttonScale * 0.9f, 512f, 512f, "BookMask", -0.02f);
            }
            else
            {
                CreateButtton(transform, ref normalObj, ref hoverObj, this.gameObject.name, normal, hover, false, buttonScale, 512f, 512f, "BookMask", -0.02f);
            }

            SetLockIcon(bookDescr);

            glowObj = CreateGlow("glow", glow);
            glowObj.opacity = 0f;

            // Releasing or sliding off fades the hover image to 0 over 0.3 s and then deactivates
            // it; pressing shows it at full opacity at once.
            normalObj.onFingerUp += (GKBase self) =>
            {
                Tween.OpacityTo(hoverObj, "to", 0f, "time", 0.3f, "oncomplete", new TweenCallback(() =>
                {
                    hoverObj.gameObject.SetActive(false);
                }));
            };

            normalObj.onFingerDown += (GKBase self) =>
            {
                hoverObj.gameObject.SetActive(true);
                hoverObj.opacity = 1.0f;
            };

            normalObj.onFingerOut += (GKBase self) =>
            {
                Tween.OpacityTo(hoverObj, "to", 0f, "time", 0.3f, "oncomplete", new TweenCallback(() =>
                {
                    hoverObj.gameObject.SetActive(false);
                }));
            };

            normalObj.onTap += (GKBase a, int b) =>
            {
                // Taps reach listeners only while the tile is shown, no frame sequence runs and
                // the book is not coming soon.
                if ((OnPressed != null) && !isHiden && !isAnimating && !bookDescr.isComingSoon)
                {
                    OnPressed(bookDescr);
                }
            };
        }
    }

    /// <summary>
    /// Rebuilds the tile first at the current isHiden size. When hidden, the scale waits 0.7 of
    /// openCloseAnimationTime and grows back over the last 0.3 while the frames play over the full
    /// time; with 1 s the growth runs from 0.7 s to 1 s.
    /// </summary>
    public IEnumerator Show(float openCloseAnimationTime)
    {
        Refresh(bookDescr);

        if (isHiden)
        {
            StartCoroutine(Scale(0.3f * openCloseAnimationTime, normalObj.gameObject, buttonScale, 0.7f *
                       openCloseAnimationTime));

            yield return StartCoroutine(AnimateToShow(openCloseAnimationTime));
        }

        // Runs whether or not the tile was hidden, leaving only the button visible.
        DeactivateFrames();
    }

    /// <summary>
    /// Only a shown tile is affected: the button shrinks to 90% during the first 0.3 of the time
    /// while the frames play backward over the full time.
    /// </summary>
    public IEnumerator Hide(float openCloseAnimationTime)
    {
        if (!isHiden)
        {
            StartCoroutine(Scale(0.3f * openCloseAnimationTime, normalObj.gameObject, (buttonScale * 0.9f), 0));

            yield return StartCoroutine(AnimateToHide(openCloseAnimationTime));
        }
    }

    /// <summary>
    /// Static builder also used by the buy-all button; it fills normalObj and hoverObj through ref.
    /// When maskPath loads a texture, both diced objects use it as a mask; otherwise both are built
    /// unmasked.
    /// </summary>
    public static void CreateButtton(Transform parent, ref GKObject normalObj, ref GKObject hoverObj, string buttonName, Texture2D normalTexture, Texture2D pressedTexture, bool isScalable, Vector3 scaleFactor, float width, float height, string maskPath, float hoverZ = -0.02f)
    {
        Texture2D maskTexture = null;

        if (!string.IsNullOrEmpty(maskPath))
        {
            maskTexture = AssetBundleManager2.instance.LoadResouce(maskPath) as Texture2D;
        }

        if (maskTexture != null)
        {
            normalObj = GameKitChild.CreateMobileDicedObject(parent, buttonName + "Normal", normalTexture, GameKit.Anchor.CenterCenter, width, height, maskTexture);
        }
        else
        {
            normalObj = GameKitChild.CreateMobileDicedObject(parent, buttonName + "Normal", normalTexture, GameKit.Anchor.CenterCenter, width, height);
        }

        normalObj.gameObject.AddComponent<BoxCollider>();
        normalObj.transform.localPosition = Vector3.zero;
        normalObj.transform.localScale = scaleFactor;

        if (maskTexture != null)
        {
            hoverObj = GameKitChild.CreateMobileDicedObject(parent, buttonName + "Pressed", pressedTexture, GameKit.Anchor.CenterCenter, width, height, maskTexture);
        }
        else
        {
            hoverObj = GameKitChild.CreateMobileDicedObject(parent, buttonName + "Pressed", pressedTexture, GameKit.Anchor.CenterCenter, width, height);
        }

        // The pressed image becomes a child of the normal one with unit local scale, so it follows
        // scaleFactor and any later Scale animation. It starts inactive and is moved along its own
        // z axis by hoverZ.
        hoverObj.transform.parent = normalObj.transform;
        hoverObj.transform.localScale = new Vector3(1, 1, 1);
        hoverObj.transform.localPosition = Vector3.zero;
        hoverObj.gameObject.SetActive(false);
        hoverObj.gameObject.transform.Translate(0f, 0f, hoverZ);
    }
}
