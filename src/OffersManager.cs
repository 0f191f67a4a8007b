/*
 * Fetches a JSON list of offers, picks the one for the current platform, and downloads and unzips
 * its art package when its version has changed. It also gets the current time from a remote time
 * service. InitializeCoroutine runs GetOffer, DownloadAndSave and GetTimeFromServer in that order,
 * and they share currentOffer and currentDateTime. IsActive shows the offer only if its art files
 * exist, the stored install time is inside the install window, and the current time is inside the
 * offer window. The OfferVersion and InstallDateTime preferences carry state between runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Holds one offer's values as raw JSON strings; dates are parsed only in IsActive, and coinsSum
/// only in GetInApp. Art paths take the form folder/file, as built by ParseOffer.
/// </summary>
public class OfferDescr
{
	public string title = string.Empty;
	public string inAppPurchaseID = string.Empty;
	public string startInstallDateTime = string.Empty;
	public string endInstallDateTime = string.Empty;
	public string startOfferDateTime = string.Empty;
	public string endOfferDateTime = string.Empty;
	public string coinsSum = string.Empty;
	public string offerArtBG = string.Empty;
	public string offerArtButtonNormal = string.Empty;
	public string offerArtButtonHover = string.Empty;
	public string buyCoinsViewArtNormal = string.Empty;
	public string buyCoinsViewArtHover = string.Empty;
	public string url = string.Empty;
	public string platformName = string.Empty;
	public string version = string.Empty;
	public Vector2 coordiantes = Vector2.zero;
	
	/// <summary>
	/// The zip name from url without its extension: a url ending in "spring.zip" gives "spring",
	/// the subfolder of the caches directory that the archive is extracted into.
	/// </summary>
	public string folder = string.Empty;
	
	public PurchasableItem GetInApp ()
	{
		
		// int.Parse throws if coinsSum is empty or not numeric.
		PurchasableItem inApp = new PurchasableItem () {coinsCost = int.Parse (coinsSum), Id = inAppPurchaseID,isForOffer = true};
		return inApp;
	}
	
	/// <summary>
	/// Empty art paths are skipped, so they never block the result. For the others, only the file
	/// name is kept and looked up inside this offer's folder.
	/// </summary>
	public bool IsAllFilesDownloaded ()
	{
		if (!string.IsNullOrEmpty (offerArtBG) && !IsFileDownloaded (Path.GetFileName (offerArtBG))) {
			return false;
		}
	
		if (!string.IsNullOrEmpty (offerArtButtonNormal) && !IsFileDownloaded (Path.GetFileName (offerArtButtonNormal))) {
			return false;
		}
	
		if (!string.IsNullOrEmpty (offerArtButtonHover) && !IsFileDownloaded (Path.GetFileName (offerArtButtonHover))) {
			return false;
		}
	
		if (!string.IsNullOrEmpty (buyCoinsViewArtNormal) && !IsFileDownloaded (Path.GetFileName (buyCoinsViewArtNormal))) {
			return false;
		}
	
		if (!string.IsNullOrEmpty (buyCoinsViewArtHover) && !IsFileDownloaded (Path.GetFileName (buyCoinsViewArtHover))) {
			return false;
		}
	
		return true;
	}
	
	/// <summary>
	/// Checks caches/folder/fileName, the same location DownloadAndSave extracts into.
	/// </summary>
	private bool IsFileDownloaded (string fileName)
	{
		string folder = iOSBinding.instance.GetCachesDirectory ();
		string filePath = CustomFunctions.CombinePath (new string[]{folder, this.folder, fileName});
		return File.Exists (filePath);
	}
}

public class OffersManager : Singleton<OffersManager>
{
	/// <summary>
	/// Stays null until GetOffer finds an entry whose Platform_Name matches the default platform.
	/// </summary>
	public OfferDescr currentOffer;
	
	string offersJsonLink = "http://offers-cdn.example/offers/offers.txt";
	string yahoo = "http://developer.yahooapis.com/TimeService/V1/getTime?appid=YOUR_YAHOO_APP_ID&output=json";
	/// <summary>
	/// Starts far in the future and is reset to the same value when the time request fails. Until a
	/// server time arrives, IsActive compares both windows against this value, and it is also the
	/// fallback install time.
	/// </summary>
	DateTime currentDateTime = DateTime.Parse ("01/01/2050 00:00:00");

	public override void Init ()
	{
		base.Init ();
		
		// In the editor outside play mode no coroutines start; on devices, or while playing,
		// loading begins.
		if (!Application.isEditor || Application.isPlaying)
		{
			Initialize ();
		}
	}


	private void Initialize ()
	{
		StartCoroutine (InitializeCoroutine ());
	}

	/// <summary>
	/// A package is downloaded only when the stored OfferVersion differs from the fetched one. The
	/// new version is stored once DownloadAndSave finishes, so the same package is not fetched
	/// again on the next launch.
	/// </summary>
	IEnumerator InitializeCoroutine ()
	{
		yield return StartCoroutine (GetOffer ());
		if (currentOffer != null) {
			string folder = iOSBinding.instance.GetCachesDirectory ();
		
			if (BookStorePrefs.instance.GetString ("OfferVersion") != currentOffer.version) {
				iOSBinding.instance.Log("if(BookStorePrefs.instance.GetString(OfferVersion) != currentOffer.version)");
				yield return StartCoroutine (DownloadAndSave (currentOffer.url, folder));
				BookStorePrefs.instance.SetString ("OfferVersion", currentOffer.version);
			}
		
			yield return StartCoroutine (GetTimeFromServer ());
		}
	
	}

	/// <summary>
	/// The Timestamp is seconds added to the Unix epoch; for example, 86400 gives one day after it.
	/// </summary>
	IEnumerator GetTimeFromServer ()
	{
		var timeRequest = new WWW (yahoo);
		string timeResponse = string.Empty;
		yield return timeRequest;
		if (string.IsNullOrEmpty (timeRequest.error)) {
			
			timeResponse = timeRequest.text;
		
			Hashtable timeHashTable = JSON.JsonDecode (timeResponse) as Hashtable;
			long timeStamp = long.Parse (((timeHashTable ["Result"] as Hashtable)["Timestamp"]).ToString ());
			currentDateTime = DateTime.Parse ("01/01/1970 00:00:00");
			currentDateTime = currentDateTime.AddSeconds (timeStamp);
		
			// Written only once, at the first successful time response, so it records the first
			// time server time was seen. It is stored with DateTime.ToString and read back with
			// DateTime.Parse, both in the current culture.
			if (!BookStorePrefs.instance.HasKey ("InstallDateTime")) {
				BookStorePrefs.instance.SetString ("InstallDateTime", currentDateTime.ToString ());
				BookStorePrefs.instance.Save ();
			}
		} else {
			currentDateTime = DateTime.Parse ("01/01/2050 00:00:00");
		}
		


	}

	/// <summary>
	/// The offer strings must match the format exactly: two-digit day, two-digit month and
	/// four-digit year separated by dots, then 24-hour time with colons. Otherwise ParseExact
	/// throws FormatException. Both windows include their end points. When no install time is
	/// stored, currentDateTime stands in for it.
	/// </summary>
	public bool IsActive (OfferDescr offer)
	{
		if (offer == null) {
			return false;
		}
		string format = "dd'.'MM'.'yyyy' 'HH':'mm':'ss";
		DateTime currentInstallDateTime = DateTime.Parse (BookStorePrefs.instance.GetString ("InstallDateTime", currentDateTime.ToString ()));
		DateTime installLowerDate = DateTime.ParseExact (offer.startInstallDateTime, format, null);
		DateTime installUpperDate = DateTime.ParseExact (offer.endInstallDateTime, format, null);

		DateTime offerLowerDateTime = DateTime.ParseExact (offer.startOfferDateTime, format, null);
		DateTime offerUpperDateTime = DateTime.ParseExact (offer.endOfferDateTime	, format, null);
		
		iOSBinding.instance.Log ("currentDateTime " + currentDateTime.ToString ());
		iOSBinding.instance.Log ("installLowerDate " + installLowerDate.ToString ());
		iOSBinding.instance.Log ("installUpperDate " + installUpperDate.ToString () );
		iOSBinding.instance.Log ("offerLowerDateTime " + offerLowerDateTime.ToString ());
		iOSBinding.instance.Log ("offerUpperDateTime " + offerUpperDateTime.ToString ());
		
		
		bool isRightInstallDate = false;
		bool isRightTimeToShowOffer = false;
		bool isAllFilesDownloaded = offer.IsAllFilesDownloaded ();

		if (currentInstallDateTime >= installLowerDate && currentInstallDateTime <= installUpperDate) {
			isRightInstallDate = true;
		}
		
		if (currentDateTime >= offerLowerDateTime && currentDateTime <= offerUpperDateTime) {
			isRightTimeToShowOffer = true;
		}
		
		iOSBinding.instance.Log ("isAllFilesDownloaded " + isAllFilesDownloaded);
		iOSBinding.instance.Log ("isRightInstallDate " + isRightInstallDate);
		iOSBinding.instance.Log ("isRightTimeToShowOffer " + isRightTimeToShowOffer);
		
		return isAllFilesDownloaded && isRightInstallDate && isRightTimeToShowOffer;
		
	}
	
	IEnumerator GetOffer ()
	{
		// Checks connectivity every 15 seconds for as long as it takes; the download starts only
		// once the device is online.
		while (!iOSBinding.instance.hasInternetConnection ()) {
			yield return new WaitForSeconds (15);
		}
		var www = new WWW (offersJsonLink);
		yield return www;
		if (string.IsNullOrEmpty (www.error)) {
		
			bool jsonParseIsSuccess = false;
		
			Hashtable offer = JSON.JsonDecode (www.text,ref jsonParseIsSuccess) as Hashtable;
		
			if (jsonParseIsSuccess) {
				ArrayList offers = offer ["Offers"] as ArrayList;
				string currentPlatformName = PlatformsManager.sharedObject().GetDefaultPlatform().name;
				// The assignment repeats for each matching entry, so the last entry with this
				// platform name becomes currentOffer.
				foreach (Hashtable offerObj in offers) {
					if (string.Equals (offerObj ["Platform_Name"] as string, currentPlatformName)) {
						currentOffer = ParseOffer (offerObj);
					}
				}

				if(currentOffer != null)
				{
					// Version and Title come from the top level of the JSON, not from the offer
					// entry, so they apply to whichever entry was chosen.
					currentOffer.version = offer["Version"] as string;	
					currentOffer.title = offer["Title"] as string;
				}
			}
			
			
			www.Dispose ();
		
		} else {
			iOSBinding.instance.LogError (www.error);
		}
	}

	/// <summary>
	/// The "as string" casts yield null for missing or non-string values. Because int.Parse(null)
	/// throws ArgumentNullException, the Coords left and top values must be JSON strings.
	/// </summary>
	private OfferDescr ParseOffer (Hashtable offer)
	{
		OfferDescr offerDescr = new OfferDescr ();
		
		offerDescr.url = offer ["Url"] as string;
		offerDescr.folder = Path.GetFileNameWithoutExtension (offerDescr.url);
		
		
		offerDescr.inAppPurchaseID = offer ["In_App_Purchase_ID"] as string;
		offerDescr.startInstallDateTime = offer ["Start_Install_Date_Time"] as string;
		offerDescr.endInstallDateTime = offer ["End_Install_Date_Time"] as string;
		offerDescr.startOfferDateTime = offer ["Start_Offer_Date_Time"] as string;
		offerDescr.endOfferDateTime = offer ["End_Offer_Date_Time"] as string;
		offerDescr.coinsSum = offer ["Coins_Sum"] as string;
	
		offerDescr.offerArtBG = CustomFunctions.CombinePath (new string[]{offerDescr.folder, offer ["Offer_Art_BG"] as string});
		offerDescr.offerArtButtonNormal = CustomFunctions.CombinePath (new string[]{offerDescr.folder, offer ["Offer_Art_Button_Normal"] as string});
		offerDescr.offerArtButtonHover = CustomFunctions.CombinePath (new string[]{offerDescr.folder, offer ["Offer_Art_Button_Hover"] as string});
	
		offerDescr.buyCoinsViewArtNormal = CustomFunctions.CombinePath (new string[]{offerDescr.folder, offer ["Buy_Coins_View_Art_Normal"] as string});
		offerDescr.buyCoinsViewArtHover = CustomFunctions.CombinePath (new string[]{offerDescr.folder, offer ["Buy_Coins_View_Art_Hover"] as string});
	
		offerDescr.platformName = offer ["Platform_Name"] as string;
	
		Hashtable coords = offer ["Coords"] as Hashtable;
	
		offerDescr.coordiantes.x = int.Parse (coords ["left"] as string);
		offerDescr.coordiantes.y = int.Parse (coords ["top"] as string);
	
	
		return offerDescr;
	}

	/// <summary>
	/// Saves the zip under its URL file name in destinationFolder, extracts it into
	/// destinationFolder/currentOffer.folder, then deletes the zip. currentOffer must already be
	/// set. On a download error, the error is logged and nothing is extracted.
	/// </summary>
	IEnumerator DownloadAndSave (string url, string destinationFolder)
	{
		
		//download
		if (!Directory.Exists (destinationFolder)) {
		
			Directory.CreateDirectory (destinationFolder);
		}
		
		string fileName = Path.GetFileName (url);
		string zipFilePath = CustomFunctions.CombinePath (new string[]{destinationFolder, fileName});
		var www = new WWW (url);
		yield return www;
		if (string.IsNullOrEmpty (www.error)) {
			File.WriteAllBytes (zipFilePath, www.bytes);
		} else {
			iOSBinding.instance.LogError (www.error);
			yield break;
		}
		www.Dispose ();
		
		destinationFolder = CustomFunctions.CombinePath (new string[]{destinationFolder, currentOffer.folder});
		//Unzipping
           
		ZipArchive zipFile = new ZipArchive ();

		zipFile.Extract (zipFilePath, destinationFolder, string.Empty, null);
		File.Delete (zipFilePath);
	}

}
