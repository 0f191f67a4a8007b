/*
 * Holds one banner's label, panel, texture and the asset bundle it was loaded from.
 */
using UnityEngine;

public class AlertBuyBannerItem : MonoBehaviour
{
    public UILabel text;
    public GameObject panel;
    public UITexture texture;
    [HideInInspector] public AssetBundle imageAsset;
}
