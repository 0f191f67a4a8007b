/*
 * Gives the buy-book alert the scroller's grid and wrap content.
 */
using UnityEngine;

public class AlertBuyBookScrollArea : MonoBehaviour
{
    public UIGrid grid;
    public UIWrapContent wrapper;
}
