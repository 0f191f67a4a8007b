/*
 * Turns an orthographic UI camera's size into the world width and height of the visible area and
 * nine anchor points around it, which ScreenAdaptor instances read through the static instance
 * property. The first copy to wake with a camera assigned computes everything in Awake and becomes
 * the singleton, and all of these values live in static fields. It also counts the adaptors that
 * are mid-adaptation through NotificationCenter messages and posts OnScreenAdaptionComplete when
 * that count returns to zero.
 */
using UnityEngine;
using Ratio = ResolutionAdapter.Resolution;

public class ScreenAdaptorCamera : MonoBehaviour{

    private static float orthoSize = 0f;
    private static Ratio screenRatio = Ratio.None;

    public Camera uiCamera;

    private static ScreenAdaptorCamera _instance = null;         //Singleton
    private static float screenWidth;
    private static float screenHeight;
    private static float ratio;

    /// <summary>
    /// Incremented for each ScreenAdaptionStarted and decremented for each ScreenAdaptionFinished;
    /// it is static, so every copy of this component shares it.
    /// </summary>
    private static int adaptorsCount = 0;

    public static ScreenAdaptorCamera instance{
        get{
            return _instance;
        }
    }

    public static float ScreenWidth{
        get{
            return screenWidth;
        }
    }

    public static float ScreenHeight{
        get{
            return screenHeight;
        }
    }

    private static Vector2 upperLeft    = Vector2.zero;
    private static Vector2 upperCenter  = Vector2.zero;
    private static Vector2 upperRight   = Vector2.zero;

    private static Vector2 middleLeft   = Vector2.zero;
    private static Vector2 middleCenter = Vector2.zero;
    private static Vector2 middleRight  = Vector2.zero;
    
    private static Vector2 bottomLeft   = Vector2.zero;
    private static Vector2 bottomCenter = Vector2.zero;
    private static Vector2 bottomRight  = Vector2.zero;
    
    public Vector2 UpperLeft{
        get{
            return upperLeft;
        }
    }

    public Vector2 UpperCenter{
        get{
            return upperCenter;
        }
    }
    
    public Vector2 UpperRight{
        get{
            return upperRight;
        }
    }
    
    public Vector2 MiddleLeft{
        get{
            return middleLeft;
        }
    }

    public Vector2 MiddleCenter{
        get{
            return middleCenter;
        }
    }
    
    public Vector2 MiddleRight{
        get{
            return middleRight;
        }
    }
    
    public Vector2 BottomLeft{
        get{
            return bottomLeft;
        }
    }

    public Vector2 BottomCenter{
        get{
            return bottomCenter;
        }
    }
    
    public Vector2 BottomRight{
        get{
            return bottomRight;
        }
    }

    void OnEnable(){
        // The handler methods below carry the same names as the notifications registered here.
        // Registration happens in OnEnable, so an adaptor that posts before this object is enabled
        // is not counted.
        Singleton<NotificationCenter>.instance.AddObserver( this, "ScreenAdaptionStarted" );
        Singleton<NotificationCenter>.instance.AddObserver( this, "ScreenAdaptionFinished" );
    }

    void ScreenAdaptionStarted(){ adaptorsCount++; }
    void ScreenAdaptionFinished(){
        adaptorsCount--;
        // Example: three adaptors start and the count reaches 3; the completion notification is
        // posted only when the third one finishes.
        if( adaptorsCount == 0 ){
            Singleton<NotificationCenter>.instance.PostNotification( this, "OnScreenAdaptionComplete" );
        }
    }

    public Ratio ScreeenRatio{ 
        get{
            // Uses the same thresholds as ResolutionAdapter.resolution but caches the result in a
            // separate static field, computed once on first read.
            if(screenRatio == Ratio.None){
                float rat = (float)Mathf.Max (Screen.width, Screen.height) / (float) Mathf.Min (Screen.width, Screen.height);
                if(rat <= 1.343334f){ //4x3
                    screenRatio = Ratio.Screen4x3;
                }
                else if (rat <= 1.464546f){ //16x11
                    screenRatio = Ratio.Screen16x11;
                }
                else if (rat <= 1.51f){ //3x2
                    screenRatio = Ratio.Screen3x2;
                }
                else if (rat <= 1.61f){ //16x10
                    screenRatio = Ratio.Screen16x10;
                }
                else if (rat <= 1.676667f){ //5x3
                    screenRatio = Ratio.Screen5x3;
                }
                else if (rat <= 1.72){ //1024x600
                    screenRatio = Ratio.Screen1024x600;
                }
                else if(rat <= 1.787778f){ //16x9
                    screenRatio = Ratio.Screen16x9;
                }
                else{ //other
                    screenRatio = Ratio.Other;
                }
            }
            return screenRatio;
        }
    }

    void Awake(){
        // A later copy skips setup entirely, so the first camera's values stay in effect.
        if (_instance == null) {
            // Without a camera, _instance stays null and every ScreenAdaptor leaves its object
            // unchanged.
            if(uiCamera == null) {
                Singleton<iOSBinding>.instance.LogError("Place adaptor Ui camera is NULL");
                return;
            }
            orthoSize = uiCamera.orthographicSize;
            // An orthographic size is half the view height in world units, so the full height is
            // twice that size.
            screenHeight = orthoSize*2;
            
            // Width follows the pixel aspect. Example: size 5 at 1920x1080 gives height 10, ratio
            // 1.7778 and width 17.78; at 1080x1920 the ratio is still 1.7778, but width is
            // 10/1.7778 = 5.625. A square screen takes the else branch with ratio 1.
            if(Screen.width > Screen.height){
                ratio = (float)Screen.width/(float)Screen.height;
                screenWidth = ratio*screenHeight;
            }else{
                ratio = (float)Screen.height/(float)Screen.width;
                screenWidth = screenHeight/ratio;
            }
            
            // Anchors sit around the origin, half a width or height from the middle, with y
            // pointing up.
            upperLeft   = new Vector2(-screenWidth/2, screenHeight/2);
            upperCenter = new Vector2(0, screenHeight/2);
            upperRight  = new Vector2(screenWidth/2, screenHeight/2);

            middleLeft   = new Vector2(-screenWidth/2, 0);
            middleCenter = new Vector2(0, 0);
            middleRight  = new Vector2(screenWidth/2, 0);

            bottomLeft   = new Vector2(-screenWidth/2, -screenHeight/2);
            bottomCenter = new Vector2(0, -screenHeight/2);
            bottomRight  = new Vector2(screenWidth/2, -screenHeight/2);
            
            _instance = this;
        }
    }
}
