/*
 * Shows a localized connection message with a continue button that closes it, and every close runs
 * onSuccess when it is assigned. OnOpen and OnClose join the base alert's open and close chains
 * while the object is enabled. Start fills the three texts from their locale keys.
 */
using System;
using static GameKit;

public class AlertConnection : AlertBase
{
    public AlertCallback onSuccess;
    public AlertCallback onFailed;
    public string titleShortName;
    public string textShortName;
    public string buttonShortName;
    public GKText title;
    public GKText text;
    public GKText button;
    public GKButton continueBtn;

    private void OnEnable() {
   	    onClose = (AlertCallback)Delegate.Combine(onClose, new AlertCallback(OnClose));
   	    onOpen = (AlertCallback)Delegate.Combine(onOpen, new AlertCallback(OnOpen));
    }

    private void OnDisable() {
   	    onClose = (AlertCallback)Delegate.Remove(onClose, new AlertCallback(OnClose));
   	    onOpen = (AlertCallback)Delegate.Remove(onOpen, new AlertCallback(OnOpen));
    }

    private void OnClose() {
   	    Singleton<iOSBinding>.instance.Log("-----------OnClose");
   	    if (onSuccess != null) {
   		    onSuccess();
   	    }
    }

    private void OnOpen() {
   	    Singleton<iOSBinding>.instance.Log("-----------OnOpen");
    }

    private void Start() {
   	    CoreText coreText = CoreText.sharedObject();
   	    title.text = coreText.getCurrentLocale(titleShortName);
   	    title.ForceUpdateMesh();
   	    text.text = coreText.getCurrentLocale(textShortName);
   	    text.ForceUpdateMesh();
   	    button.text = coreText.getCurrentLocale(buttonShortName);
   	    button.ForceUpdateMesh();
   	    GKBase continueButton = continueBtn.button;
   	    // Tapping continue closes the alert with no extra callback; onSuccess still runs through
   	    // OnClose.
   	    continueButton.onTap = (GKTapEvent)Delegate.Combine(continueButton.onTap, new GKTapEvent(delegate(GKBase self, int tapCount) {
   		    Close(null);
   	    }));
    }
}
