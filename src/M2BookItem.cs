/*
 * Shows one book cover on the promo shelf and reports taps on it. Initialise stores the BookDescr
 * and loads its normal and hover textures from the current language's folder. Build then creates
 * the cover with a collider, a hidden hover child and a shadow. Initialise must run first, because
 * Build and the tap check read what it stores. Finger down shows the hover image, finger up or out
 * fades it away, and a simple tap on the cover raises OnTap with the stored book.
 */
using UnityEngine;

public class M2BookItem : MonoBehaviour {

    private BookDescr item;
    
    private Texture2D normal;
    private Texture2D hover;

    private GKObject normalGK;
    private GKObject hoverGK;
    private GKObject shadow;
    
    /// <summary>
    /// Build takes parameters with these same names, and inside Build they hide these fields.
    /// </summary>
    public Vector2 booksize = Vector2.zero;
    public Vector2 shadowsize = Vector2.zero;

    /// <summary>
    /// Raised with the stored BookDescr, and only after Initialise has set it.
    /// </summary>
    public System.Action<BookDescr> OnTap;


    public void Initialise(BookDescr bookItem) {
        item = bookItem;
        LanguagesManager lm = LanguagesManager.sharedObject();
        // Resource path is language + "/" + icon path; the hover texture uses the hover icon path
        // the same way.
        normal = Singleton<AssetBundleManager2>.instance.LoadResouce(lm.currentLanguage + "/" + item.iconPath) as Texture2D;
        hover = Singleton<AssetBundleManager2>.instance.LoadResouce(lm.currentLanguage + "/" + item.hoverIconPath) as Texture2D;
    }
    
    public void Build(Texture2D bookShadow, Vector2 booksize, Vector2 shadowsize) {       
        // Build book object.
        CreateGk(ref normalGK, 
                 ref hoverGK, 
                 gameObject.transform, 
                 item.name,
                 normal,
                 hover,
                 booksize.x, 
                 booksize.y,
                 -0.02f
                 );
        
        // Build its shadow.
        shadow = GameKitChild.CreateMobileDicedObject(gameObject.transform, 
                                                      "Shadow",
                                                      bookShadow,
                                                      GameKit.Anchor.CenterCenter,
                                                      shadowsize.x, 
                                                      shadowsize.y
                                                      );
        // Local depth offsets: the shadow at -0.08 and the cover at -0.2, with the hover image a
        // further -0.02 inside the cover. Both go on the same layer as the shelf's collider.
        shadow.transform.Translate(0, 0, -0.08f);
        shadow.gameObject.layer = LayerMask.NameToLayer("ScrollItemsLayer");
        
        normalGK.transform.Translate(0, 0, -0.2f);
        normalGK.gameObject.layer = LayerMask.NameToLayer("ScrollItemsLayer");
        
        // Finger up and finger out share a 0.3 s fade. The hover object is deactivated only when
        // the fade completes. Finger down shows it at full opacity at once.
        normalGK.onFingerUp += delegate(GKBase self) {
            Tween.OpacityTo(
                hoverGK,
                "to", 0f,
                "time", 0.3f,
                "oncomplete", new TweenCallback(
                                   delegate() {
                                       hoverGK.gameObject.SetActive(false);
                                   }
                               )
             );
        };
        normalGK.onFingerDown += delegate(GKBase self) {
            hoverGK.gameObject.SetActive(true);
            hoverGK.opacity = 1;
        };
        normalGK.onFingerOut += delegate(GKBase self) {
            Tween.OpacityTo(
                hoverGK,
                "to", 0f,
                "time", 0.3f,
                "oncomplete", new TweenCallback(
                                   delegate() {
                                       hoverGK.gameObject.SetActive(false);
                                   }
                               )
            );
        };
        
    }

    /// <summary>
    /// Returns both objects through the ref parameters. Only the normal object gets a BoxCollider,
    /// which is what touch picking hits.
    /// </summary>
    private void CreateGk(
                    ref GKObject normalObj, 
                    ref GKObject hoverObj, 
                    Transform parent, 
                    string buttonName, 
                    Texture2D normalTexture, 
                    Texture2D pressedTexture,
                    float width, 
                    float height, 
                    float hoverZ = -0.02f
                    ) {
        normalObj = GameKitChild.CreateMobileDicedObject(
                                parent, 
                                buttonName + "Normal", 
                                normalTexture, 
                                GameKit.Anchor.CenterCenter, 
                                width, 
                                height
                                );
        
        normalObj.gameObject.AddComponent<BoxCollider>();
        normalObj.transform.localPosition = Vector3.zero;
        hoverObj = GameKitChild.CreateMobileDicedObject(
                                   parent, 
                                   buttonName + "Pressed", 
                                   pressedTexture, 
                                   GameKit.Anchor.CenterCenter, 
                                   width, 
                                   height
                                   );      
        // Parenting the hover object under the normal one makes it follow the cover. Zeroing its
        // local position after reparenting centres it on the cover.
        hoverObj.transform.parent = normalObj.transform;
        hoverObj.transform.localPosition = Vector3.zero;      
        hoverObj.gameObject.SetActive(false);
        hoverObj.gameObject.transform.Translate(0, 0, hoverZ);
    }
    
    /// <summary>
    /// EasyTouch's tap event is global. Removing the handler in both OnDisable and OnDestroy is
    /// harmless, because removing a delegate that is not present does nothing.
    /// </summary>
    void OnEnable() {
        EasyTouch.On_SimpleTap += On_SimpleTap;
    }
    void OnDisable() {
        EasyTouch.On_SimpleTap -= On_SimpleTap;
    }
    void OnDestroy() {
        EasyTouch.On_SimpleTap -= On_SimpleTap;
    }
    /// <summary>
    /// Every book item receives every tap, so each compares the picked object with its own cover
    /// before raising OnTap.
    /// </summary>
    void On_SimpleTap(Gesture gesture) {
        if (gesture.pickObject == normalGK.gameObject) {
            if (OnTap != null && item != null)
                OnTap(item);
        }
    }
}
