/*
 * Offers to continue reading a book. OnEnable localizes the texts and builds the book's icon. The
 * yes button records the choice and calls onYes, and a close with closeClicked set clears the
 * saved continue state.
 */
using System;
using UnityEngine;
using static GameKit;

public class AlertContinue : AlertBase
{
    public GKObject yes;
    public GKText gkyes;
    public GKText gktitle;
    public GameObject Icon;

    [HideInInspector]
	public AlertCallback onYes;

    [HideInInspector]  
	public BookItem item;

    [HideInInspector]
	public BookDescr bookItem;

    protected GKObject gkIcon;
    protected Texture2D iconTexture;

    private void OnEnable() {
        CoreText coreText = CoreText.sharedObject();
        gktitle.text = coreText.getCurrentLocale("main_continue_title");
        gktitle.ForceUpdateMesh();
        gkyes.text = coreText.getCurrentLocale("main_continue_btn_title");
        gkyes.ForceUpdateMesh();

        // bookItem must be set before the alert is enabled. The icon is loaded from a path
        // prefixed with the current language code, and nothing is drawn if it fails to load.
        iconTexture = Singleton<AssetBundleManager2>.instance.LoadResouce(LanguagesManager.sharedObject().currentLanguage + "/" + bookItem.iconPath) as Texture2D;
        if (iconTexture != null) {
            gkIcon = GameKitChild.CreateMobileDicedObject(Icon.transform, "gkicon", iconTexture, GameKit.Anchor.CenterCenter, 350, 516);
            gkIcon.transform.localPosition = new Vector3(0.0f, 0.35f, 0);
            gkIcon.transform.localScale = new Vector3(0.9f, 0.9f, 1);
            gkIcon.gameObject.layer = LayerMask.NameToLayer("GUI");
            gkIcon.gameObject.SetActive(true);
        }

        onClose = (AlertCallback) Delegate.Combine(onClose, new AlertCallback(OnClose));
    }

    private void OnDisable() {
        onClose = (AlertCallback)Delegate.Remove(onClose, new AlertCallback(OnClose));
   	
        // The icon is rebuilt on every enable, so it is destroyed here to avoid stacking copies.
        if (gkIcon != null) {
            UnityEngine.Object.Destroy(gkIcon.gameObject);
        }
    }

    private void Start() {
        if (yes != null) {
            GKBase yesButton = this.yes;
            yesButton.onTap = (GKTapEvent)Delegate.Combine(yesButton.onTap, new GKTapEvent(delegate(GKBase self, int tapCount) {
                this.playBtnClickMusic();
                Singleton<BookStorePrefs>.instance.SetInt("isContinueRead", 1);
                Singleton<BookStorePrefs>.instance.Save();
                // Closes only when the alert is active, then calls onYes after the close has
                // started.
                if (this.gameObject.activeInHierarchy) {
                    this.Close(null);
                }
                if (this.onYes != null) {
                    this.onYes();
                }
            }));
        }
    }

    protected void OnClose() {
   	    // When closeClicked is set, the stored continue state is reset: page 0, book id "NA" and
   	    // the main menu as the scene to load.
   	    if (this.closeClicked) {
   		    MainMenu.mainMenu.CallPlayEvents();
   		    Singleton<BookStorePrefs>.instance.SetInt("continueBookPage", 0);
   		    Singleton<BookStorePrefs>.instance.SetString("continueBookId", "NA");
   		    Singleton<BookStorePrefs>.instance.SetString("SceneToLoad", "MainMenu");
   		    Singleton<BookStorePrefs>.instance.Save();
   	    }
    }
}
