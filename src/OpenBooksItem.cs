/*
 * Drives one book tile in a store list. Init runs once: it stores the book and the buy callback,
 * attaches a single click delegate to both buttons, loads the icons from asset bundles under the
 * current language folder, fills in the cost and texts, and lays out both tables. Refresh then
 * shows either the buy button or the purchased marker, and it can be called again after the book's
 * state changes. A click passes the book to the callback only when the book is neither free nor
 * pre-open.
 */
using UnityEngine;
using System.Collections.Generic;

public class OpenBooksItem : MonoBehaviour
{
	public UILabel buyText;
	public UILabel alreadyBuyedText;
	public UILabel coinsCost;
    public UITexture normal;
    public UITexture hover;
	public UIButton buyButton;
	public UIButton bookButton;
	public GameObject alreadyBuyed;
	public UITable alreadyBuyedTable;
	public UITable buyTable;

	bool isInited = false;

	List<string> currentBookIds;

	[HideInInspector] public BookDescr m_Book;

	EventDelegate onButtonClick;
	System.Action<BookDescr> onBuyButtonPress;

	private int packCost;

	CoreText textManager;

	public void Init(BookDescr book, System.Action<BookDescr> onBuyButtonPress)
	{
		// Repeated calls do nothing, so a tile cannot be rebound to another book.
		if(!isInited)
		{
			isInited = true;
			m_Book = book;
			this.onBuyButtonPress = onBuyButtonPress;
			textManager = CoreText.sharedObject();

			onButtonClick = new EventDelegate(delegate() 
			{
				if (onBuyButtonPress != null && !m_Book.isFree && !m_Book.isPreOpen)
				{
					onBuyButtonPress(m_Book);
				}
			});

			buyButton.onClick.Add(onButtonClick);
			bookButton.onClick.Add(onButtonClick);

			LanguagesManager lm = LanguagesManager.sharedObject();
			CoreText ct = CoreText.sharedObject();

			string bookName = string.Empty;
			int sum = 0;

			sum += m_Book.coinsCost;
			bookName += ct.getCurrentLocale(m_Book.sceneName) + ct.getCurrentLocale("main_buybook_title") + ", \n";
			// The asset path is "<language>/<iconPath>", for example "de/" followed by the icon
			// path.
			normal.mainTexture = AssetBundleManager2.instance.LoadResouce(lm.currentLanguage + "/" + m_Book.iconPath) as Texture2D;
            hover.mainTexture = AssetBundleManager2.instance.LoadResouce(lm.currentLanguage + "/" + m_Book.hoverIconPath) as Texture2D;

			coinsCost.text = m_Book.coinsCost.ToString();

			buyText.text = textManager.getCurrentLocale("alert_kios_openbooks_open_text");
			alreadyBuyedText.text = textManager.getCurrentLocale("alert_kios_openbooks_purchased_text");

			alreadyBuyedTable.repositionNow = true;
			alreadyBuyedTable.Reposition();

			buyTable.repositionNow = true;
			buyTable.Reposition();

			Refresh();
		}
	}

	public void Refresh()
	{
		if(m_Book.isFree || m_Book.isPreOpen)
		{
			Debug.Log(buyText.text);

			// Clearing the tween target stops the button from animating on press for an owned
			// book.
			bookButton.tweenTarget = null;

			buyButton.gameObject.SetActive(false);
			alreadyBuyed.SetActive(true);
		}
		else
		{
			Debug.Log(alreadyBuyedText.text);

			buyButton.gameObject.SetActive(true);
			alreadyBuyed.SetActive(false);
		}
	}
}
