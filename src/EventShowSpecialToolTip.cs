/*
 * Treats three finished tasks as bits of an index from 0 to 7, plays the tooltip at that index,
 * and resets it. An inactive object stops instead.
 */
using UnityEngine;

public class EventShowSpecialToolTip : EventBase {
    public EventDragedToPlace metla;
    public EventDragedToPlace schetka;
    public EventCheckDragedEvents tarelki;
    public EventInfoTooltip[] tooltips;
    int index = 0;

    protected override void OnPlay() {
        if(!gameObject.activeInHierarchy) {
            Stop(pageClosing:false);
            index = 0;
            return;
        }
        if (metla.isPlayed) {
            // Example: metla and tarelki done, schetka not, gives 4 + 1 = 5.
            index += 4;
        }
        if (schetka.isPlayed) {
            index += 2;
        }
        if (tarelki.isPlayed) {
            index += 1;
        }
        if (tooltips[index] != null) {
            tooltips[index].Play();
        }
        index = 0;
    }
}
