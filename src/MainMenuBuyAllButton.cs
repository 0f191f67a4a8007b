/*
 * Shows one purchase button on the main menu, together with two leaf decoration groups that are
 * switched on and off with it. A caller chooses what it shows either with a BuyAllSate, which
 * picks one of the inspector path pairs, or with a PurchasableItem, whose own button paths are
 * used. Each SetState clears the previous button and textures and loads new ones through
 * Resources. Only when both load does it rebuild the button via MainMenuBookItem.CreateButtton and
 * wire the hover and tap handlers; otherwise the whole group is hidden.
 */
using System;
using UnityEngine;

public class MainMenuBuyAllButton : MonoBehaviour
{
    public enum BuyAllSate
    {
        BUY_ALL_30,
        BUY_ALL,
        HIDEN,
        DOWNLOAD_ALL,
        RIGHT_INAPP,
        CRISTMAS,
        FREE_COINS
    }

    public GameObject buttonParent;
    public GameObject leavesOverParent;
    public GameObject leavesUnderParent;

    public string buyAllNormalPath;
    public string buyAllHoverPath;

    public string buyAll30NormalPath;
    public string buyAll30HoverPath;

    public string downloadAllNormalPath;
    public string downloadAllHoverPath;

    public string hiddenNormalPath;
    public string hiddenHoverPath;

    public string cristmasNormalPath;
    public string cristmasHoverPath;

    public string freeCoinsNormalPath;
    public string freeCoinsHoverPath;



    public Action<BuyAllSate, PurchasableItem> OnPressed;

    /// <summary>
    /// These textures come from Resources and are released with Resources.UnloadAsset before each
    /// reload.
    /// </summary>
    private Texture2D normal;
    private Texture2D hover;

    private GKObject normalObj;
    private GKObject hoverObj;
    private PurchasableItem currentInApp = null;
    /// <summary>
    /// Starts as HIDEN; read through buyState and passed to OnPressed on tap.
    /// </summary>
    private BuyAllSate currentState = BuyAllSate.HIDEN;

    public BuyAllSate buyState
    {
        get
        {
            return currentState;
        }
    }

    /// <summary>
    /// Item variant: loads the item's buttonNormal and buttonHover paths under the current language
    /// folder. A null item loads nothing, so the result is false.
    /// </summary>
    private bool initTextures(PurchasableItem inApp)
    {
        if (normalObj != null)
        {
            Destroy(normalObj.gameObject);
            normalObj = null;
        }

        if (hoverObj != null)
        {
            Destroy(hoverObj.gameObject);
            hoverObj = null;
        }

        if (normal != null)
        {
            Resources.UnloadAsset(normal);
            normal = null;
        }

        if (hover != null)
        {
            Resources.UnloadAsset(hover);
            hover = null;
        }

        if (inApp != null)
        {
            normal = Resources.Load(LanguagesManager.sharedObject().currentLanguage + "/" + inApp.buttonNormal) as Texture2D;
            hover = Resources.Load(LanguagesManager.sharedObject().currentLanguage + "/" + inApp.buttonHover) as Texture2D;
        }

        if (normal != null && hover != null)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    private bool initTextures(BuyAllSate state)
    {
        // The hover object is a child of normalObj, so destroying normalObj removes it too.
        if (normalObj != null)
        {
            Destroy(normalObj.gameObject);
            normalObj = null;
        }

        if (normal != null)
        {
            Resources.UnloadAsset(normal);
            normal = null;
        }

        if (hover != null)
        {
            Resources.UnloadAsset(hover);
            hover = null;
        }

        // Every loading case except CRISTMAS prefixes the current language folder; the CRISTMAS
        // paths are used as given. HIDEN, and RIGHT_INAPP, which has no case, leave both textures
        // null, so the method returns false.
        switch (state)
        {
            case BuyAllSate.BUY_ALL:
                {
                    normal = Resources.Load(LanguagesManager.sharedObject().currentLanguage + "/" + buyAllNormalPath) as Texture2D;
                    hover = Resources.Load(LanguagesManager.sharedObject().currentLanguage + "/" + buyAllHoverPath) as Texture2D;
                }
                break;
            case BuyAllSate.BUY_ALL_30:
                {
                    normal = Resources.Load(LanguagesManager.sharedObject().currentLanguage + "/" + buyAll30NormalPath) as Texture2D;
                    hover = Resources.Load(LanguagesManager.sharedObject().currentLanguage + "/" + buyAll30HoverPath) as Texture2D;
                }
                break;
            case BuyAllSate.DOWNLOAD_ALL:
                {
                    normal = Resources.Load(LanguagesManager.sharedObject().currentLanguage + "/" + downloadAllNormalPath) as Texture2D;
                    hover = Resources.Load(LanguagesManager.sharedObject().currentLanguage + "/" + downloadAllHoverPath) as Texture2D;
                }
                break;
            case BuyAllSate.HIDEN:
                break;
            case BuyAllSate.CRISTMAS:
                {
                    normal = Resources.Load(cristmasNormalPath) as Texture2D;
                    hover = Resources.Load(cristmasHoverPath) as Texture2D;
                }
                break;
            case BuyAllSate.FREE_COINS:
                {
                    normal = Resources.Load(LanguagesManager.sharedObject().currentLanguage + "/" + freeCoinsNormalPath) as Texture2D;
                    hover = Resources.Load(LanguagesManager.sharedObject().currentLanguage + "/" + freeCoinsHoverPath) as Texture2D;
                }
                break;
        }

        if (normal != null && hover != null)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    private void Awake()
    {
        Platforms currentPlatform = PlatformsManager.sharedObject().GetDefaultPlatform();

        // The button and leaves stay hidden until a SetState call loads both textures.
        SetActive(false);
    }

    public void SetState(PurchasableItem rightInApp)
    {
        currentInApp = rightInApp;
        // In item mode the state is HIDEN, so on a tap listeners receive HIDEN with a non-null
        // item.
        currentState = BuyAllSate.HIDEN;

        if (initTextures(currentInApp))
        {
            SetActive(true);

            // The button is 548 by 122, masked with BuyAllMask, and its hover image sits -0.01
            // along z.
            MainMenuBookItem.CreateButtton(buttonParent.transform, ref normalObj, ref hoverObj, "BuyAll", normal, hover, false, Vector3.one, 548f, 122f, "BuyAllMask", -0.01f);

            normalObj.onFingerUp += (GKBase self) =>
            {
                Tween.OpacityTo(hoverObj, "to", 0f, "time", 0.3f, "oncomplete", new TweenCallback(() => {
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
                Tween.OpacityTo(hoverObj, "to", 0f, "time", 0.3f, "oncomplete", new TweenCallback(() => {
                    hoverObj.gameObject.SetActive(false);
                }));
            };

            normalObj.onTap += (GKBase a, int b) =>
            {
                // currentState and currentInApp are read when the tap happens, so they reflect the
                // latest SetState.
                if (OnPressed != null)
                {
                    OnPressed(currentState, currentInApp);
                }
            };

        }
        else
        {
            SetActive(false);
        }
    }

    public void SetState(BuyAllSate state)
    {
        currentState = state;
        // In state mode listeners receive the chosen state with a null item.
        currentInApp = null;

        if (initTextures(state))
        {
            Debug.Log("SetState " + state);
            SetActive(true);

            MainMenuBookItem.CreateButtton(buttonParent.transform, ref normalObj, ref hoverObj, "BuyAll", normal, hover, false, Vector3.one, 548f, 122f, "BuyAllMask", -0.01f);

            normalObj.onFingerUp += (GKBase self) =>
            {
                Tween.OpacityTo(hoverObj, "to", 0f, "time", 0.3f, "oncomplete", new TweenCallback(() => {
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
                Tween.OpacityTo(hoverObj, "to", 0f, "time", 0.3f, "oncomplete", new TweenCallback(() => {
                    hoverObj.gameObject.SetActive(false);
                }));
            };

            normalObj.onTap += (GKBase a, int b) =>
            {
                if (OnPressed != null)
                {
                    OnPressed(currentState, currentInApp);
                }
            };

        }
        else
        {
            SetActive(false);
        }
    }

    private void SetActive(bool state)
    {
        // The button and both leaf groups are toggled together, including all their children.
        CustomFunctions.SetActiveRecursively(buttonParent, state);
        CustomFunctions.SetActiveRecursively(leavesOverParent, state);
        CustomFunctions.SetActiveRecursively(leavesUnderParent, state);
    }
}
