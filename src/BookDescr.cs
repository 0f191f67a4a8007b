/*
 * Holds the data for one book: names, scene and XML identifiers, artwork paths, purchase and
 * availability flags, prices, menu type and stroke colour. The class has no behaviour beyond field
 * defaults and a partial equality check.
 */
using UnityEngine;

using Parse;

public class BookDescr
{
	public enum MenuType
	{
		RussianMenu,
		EuroMenu,
		MainMenu
	}

	public int index;
	public string name;
	public string sceneName;
	public string xmlName;
	public string productId;
	public string iconPath;
	public string hoverIconPath;
	public string buyBookBannerPath;
	public string starDustBannerPath;
	public bool enable = true;
	public bool isFree;
	public bool isPreOpen;
	public bool isDownloaded;
	public bool isComingSoon;
	public bool isStandAlone = false;
	public string standAloneUrl = string.Empty;
	public bool isWeeklyOpen = false;
	/// <summary>
	/// Defaults when not set elsewhere: 200 coins or 1.99 in USD.
	/// </summary>
	public int coinsCost = 200;
	public float usdCost = 1.99f;
	
	public string bookOnShelfNormal;
	public string bookOnShelfHover;
	
	public string titleImage;
	public string coverFaceImage;
	public string coverLeftSideImage;

	public MenuType menuType;
	ParseObject user;

	public StrokeColor strokeColor = new StrokeColor();

	public BookDescr()
	{
	}

	/// <summary>
	/// Compares only the name and four status flags; paths, prices and menu type are ignored. A
	/// null argument throws.
	/// </summary>
	public bool isEqual(BookDescr book)
	{
		if (name == book.name && enable == book.enable && isFree == book.isFree && isDownloaded == book.isDownloaded && isComingSoon == book.isComingSoon) return true;
		return false;
	}
}
