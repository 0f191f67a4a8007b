/*
 * Base behaviour for pop-ups. Show dims the screen with a pixel overlay faded to 0.75 opacity,
 * hides the UI manager's buttons and fades in a close button. Close, or Played from a subclass,
 * reverses these steps and raises OnClosed or OnPlayed. The isClosed and isClosing flags keep a
 * second Show or Close from repeating the work. Subclasses hook in through OnShow and OnClose.
 */
using UnityEngine;

public class PopUpBase : MonoBehaviour {
    public event System.Action OnClosed;
    public event System.Action OnPlayed;
    
    public GKObject closeButton;
    public UIManager uiManager;
    public GKObject pixel;
    
    [HideInInspector]
    public bool isClosed = true;
    [HideInInspector]
    public bool isPlayed = false;
    [HideInInspector]
    public bool isClosing = false;

    private Vector3 pixelInitPosition;
    
    public virtual void Show() {
        // The collider is disabled before the isClosed check, so every Show call blocks close taps
        // for 4 seconds, even while the pop-up is already open.
        closeButton.collider.enabled = false;
        Invoke ("OnCollider", 4f);
        if (isClosed) {
            ShowPixel();
            HideUiButtonsWithOpacity();
            OnShow();
            isClosed = false;
            isClosing = false;
            ShowCloseButton();
        }
    }

    private void OnCollider(){
        closeButton.collider.enabled = true;   
    }

    void OnCloseButtonTap(GKBase self, int tapCount)
    {
        // A tap closes the pop-up only while it is open and not already closing.
        if(isClosed == false && isClosing == false){
            Close();
        }
    }
    
    public virtual void Close(){
        if(isClosed == false && isClosing == false){
            // This flag is set first, so repeated Close calls and taps during the fade-out do
            // nothing. OnClosed fires as the fades start, not when they end.
            isClosing = true;
            HidePixel();
            
            ShowUiButtonsWithOpacity();
            OnClose();
            HideCloseButton();
            if(OnClosed != null)
                OnClosed();
        }
    }
    
    /// <summary>
    /// Unlike Close, Played neither checks nor sets isClosing. Removing the tap handler here and
    /// again in HideCloseButton does no harm, because removing a delegate that is not subscribed
    /// leaves the event unchanged.
    /// </summary>
    protected virtual void Played() {
        
        HidePixel();
        
        ShowUiButtonsWithOpacity();
        OnClose();
        closeButton.onTap -= OnCloseButtonTap;
        HideCloseButton();
        if(OnPlayed != null)
            OnPlayed();
        isPlayed = true;
    }
    
    void ShowPixel(){
        pixel.gameObject.SetActive(true);
        pixel.opacity = 0;
        // The position is saved before the overlay moves 1.2 units along z, and HidePixel restores
        // it after its fade.
        pixelInitPosition = pixel.transform.position;
        pixel.gameObject.transform.position += new Vector3(0,0,1.2f);
        Tween.OpacityTo(new object[]
        {
            pixel,
            "to", 0.75f,
            "time", 1f
        });
    }
    
    void HidePixel(){
        Tween.OpacityTo(new object[]
        {
            pixel,
            "to", 0,
            "time", 1f,
            
            "oncomplete", new TweenCallback(()=>{
                // Deactivation and the position reset wait for the 1-second fade to finish.
                pixel.gameObject.SetActive(false);
                pixel.transform.position = pixelInitPosition;
            })
        });
    }
    
    void ShowCloseButton()
    {
        if (closeButton != null)
        {
            closeButton.opacity = 0;
            closeButton.gameObject.SetActive(true);
            // The handler is added on each show and removed in HideCloseButton, so one show-hide
            // cycle leaves it subscribed once.
            closeButton.onTap += OnCloseButtonTap;
            Tween.OpacityTo(new object[]
            {
                closeButton,
                "to", 1,
                "time", 1f
            });
        }
    }
    
    void HideCloseButton(){
        if (closeButton != null)
        {
            // Setting opacity to 1 makes the fade-out always start fully visible, even if the
            // fade-in was still running.
            closeButton.opacity = 1;
            closeButton.onTap -= OnCloseButtonTap;
            Tween.OpacityTo(new object[]
            {
                closeButton,
                "to", 0,
                "time", 1f,
                
                "oncomplete", new TweenCallback(()=>{
                    closeButton.gameObject.SetActive(false);
                })
            });
        }
    }
    
    protected virtual void OnShow(){}

    protected virtual void OnClose(){}
    
    private void HideUiButtonsWithOpacity(){
        uiManager.HideAllButtons();
    }
    
    private void ShowUiButtonsWithOpacity(){
        uiManager.ShowAllButtons();
    } 
}
