/*
 * Stops playing talk and info tooltips, then opens popup popUpIndex; stopping closes all popups.
 */
using UnityEngine;

public class EventShowPopUp : EventBase {
    public PopUpManager popUpManager;
    public int popUpIndex;

    protected override void OnPlay() {
        StopAllEventsOfType(typeof(EventTalkTooltip));
        StopAllEventsOfType(typeof(EventInfoTooltip));
        popUpManager.SetPopUpActive(popUpIndex);
    }
    protected override void OnStop() {
        if (popUpManager != null) {
            popUpManager.ClosePopUps();
        }
    }
}
