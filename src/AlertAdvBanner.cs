/*
 * Shows a promotional book banner as an alert and routes its button through a parent gate. A
 * normal open picks the next promo book in a rotation kept in prefs, while Show sets the book
 * directly. Tapping the button closes the alert and opens the gate. Passing the gate logs an
 * analytics event and opens a store URL. Failing it reopens the menu banner or reports onFailed to
 * the caller that used Show.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ParentControl;

public class AlertAdvBanner : AlertBase
{
	public AlertCallback onFailed;
	public GKObject agree;
	public GKText agreeBtnGKText;

	Color textColor;

	List<BookDescr> books = new List<BookDescr>();

    private bool isFromShow;
	
	public override void OnBeforeOpen ()
	{
        // Show sets this flag and nothing clears it. After Show has run once, later opens skip
        // base.OnBeforeOpen and keep the background and colour Show chose.
        if (isFromShow)
        {
            return;
        }

        // The book list is filled only once. Later opens return here, so the rotation index does
        // not advance again for this instance.
        if (books.Count > 0)
            return;

        base.OnBeforeOpen();

        IList<BookDescr> d = BooksManager.instance.GetPromoBooks();
		foreach(BookDescr book in d)
			books.Add(book);

		// With no promo books, the background and text colour are left unchanged.
		if (books.Count == 0)
			return;
			
		// The first run stores 0. Later runs store the next index, wrapping at the count. With 3
		// books the sequence is 0, 1, 2, 0, 1, 2.
		int index = 0;
		if (!BookStorePrefs.instance.HasKey("advBanner"))
		{
			BookStorePrefs.instance.SetInt("advBanner", 0);
		}
		else
		{
			index = BookStorePrefs.instance.GetInt("advBanner");
			index = (index + 1) % books.Count;
			BookStorePrefs.instance.SetInt("advBanner", index);
		}
        	
		if (index < books.Count)
		{
			// The banner path is prefixed with the current language, as in "en/" plus the book's
			// banner path.
			background = LanguagesManager.sharedObject().currentLanguage + "/" + books[index].starDustBannerPath;
			textColor = books[BookStorePrefs.instance.GetInt("advBanner")].strokeColor.getColor();
		}
		else
		{
			textColor = new Color(10f / 255f, 78f / 255f, 121f / 255f);
		}
    }

    public void Show(BookDescr book, bool withPixel)
    {
        isFromShow = true;
        background = LanguagesManager.sharedObject().currentLanguage + "/" + book.starDustBannerPath;
        textColor = book.strokeColor.getColor();
        Open(withPixel);
    }
	
	void OnEnable()
	{
		onClose += OnClose;

		CoreText coreText = CoreText.sharedObject();
		agreeBtnGKText.text = coreText.getCurrentLocale("more_bonuses");
		// The outline colour comes from textColor as set before the object is enabled, so
		// OnBeforeOpen or Show must run first for it to match the book.
		agreeBtnGKText.outlineColor = textColor;
		agreeBtnGKText.ForceUpdateMesh();
		agree.onTap += OnAgreeTap;
	}

	private void OnAgreeTap(GKBase a, int b)
	{
		iOSBinding.instance.Log ("Tap");
		Close(delegate() {
			OpenParentControl();
		});
	}

	private void OpenParentControl()
	{
		ParentControlManager.instance.ShowParentControl(EnvironmentType.BOOKSTORE, delegate() {
            // The label is the file part of the background after its last '/'. For example,
            // "en/promo/b.png" logs "b.png", tagged with the shelf or the main menu as its source.
            Analytics.instance.LogEvent("M4_adv.WANT(Clicked)", ((isFromShow) ? "M2_BookShelf" : "Main_Menu_Alert"), (background.Substring(background.LastIndexOf('/') + 1)), AnalyticsType.FLURRY, false);
			Application.OpenURL("https://play.google.com/store/apps/details?id=com.alsanix.bookstore4");
	    }, delegate() {
            // If the gate is failed from the menu banner, the alert opens again. If it came from
            // Show, the caller is told through onFailed.
            if (!isFromShow)
                Open(true);
            else if (onFailed != null)
            {
                onFailed();
            }
        }, false);
	}

	private void OnClose() 
	{
		if (onFailed != null)
		{
			onFailed();
		}
	}

	/// <summary>
	/// Unsubscribes what OnEnable added, so repeated enable/disable cycles do not stack handlers.
	/// </summary>
	void OnDisable()
	{
		onClose -= OnClose;
		agree.onTap -= OnAgreeTap;
	}
}
