/*
 * Sets up the open-all button for the current language and shows the given coin price. Russian
 * shows the za sprite and uses the Russian sprite pair; any other language hides za and uses the
 * English pair. The price table is then repositioned so it fits the new label.
 */
using UnityEngine;

public class OpenAllButton : MonoBehaviour
{
    public UILabel coinsText;
    public UITable priceTable;

    public UISprite normal;
    public UISprite hover;

    public string ruNormalSpriteName;
    public string ruHoverSpriteName;

    public string enNormalSpriteName;
    public string enHoverSpriteName;

    public UISprite za;

    public void Refresh(int price)
    {
        if (LanguagesManager.sharedObject().currentLanguage == "ru")
        {
            za.gameObject.SetActive(true);
            normal.spriteName = ruNormalSpriteName;
            hover.spriteName = ruHoverSpriteName;
        }
        else
        {
            za.gameObject.SetActive(false);
            normal.spriteName = enNormalSpriteName;
            hover.spriteName = enHoverSpriteName;
        }

        coinsText.text = price.ToString();
        priceTable.repositionNow = true;
        priceTable.Reposition();
    }
}
