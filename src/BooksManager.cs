/*
 * Keeps the book catalogue in an encrypted XML file in the caches directory, seeded on first run
 * from a bundled per-platform file, and holds it in memory as currentBooks. Init calls Initialize
 * once, which seeds the file, reads platform settings, fills the in-app purchase list, decrypts
 * and parses the XML, merges ownership kept by older storage, computes price totals, sorts by
 * index and saves. Query methods filter currentBooks by the flags enable, isFree (owned),
 * isComingSoon, isStandAlone, isPreOpen and isDownloaded, the last refreshed from cache
 * directories on demand. SyncWithParse merges owned books and coins with a per-user "Bookstore"
 * Parse object and applies the result locally. Most members read currentBooks, so they may only be
 * called after Initialize has filled it.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using Parse;
using System.Security.Cryptography;
using System.Text;
using System.Linq.Expressions;

public class BooksManager : Singleton<BooksManager>
{
    public string[][] bubles;
    private static BooksManager sharedObj;

    /// <summary>
    /// Filled by FillInAppList or FillInAppListFromLocal; GetMaxMinInapps derives minInApp and
    /// maxInApp from it, and GetRightInApp scans it.
    /// </summary>
    public List<PurchasableItem> inAppList = new List<PurchasableItem>();

    /// <summary>
    /// Working catalogue file name, used in the caches directory and also, by SyncWithOldBookDescr,
    /// under the persistent data path.
    /// </summary>
    static string fileName = "books.xml";
    /// <summary>
    /// Bundled seed catalogue that CopyFileIntoDocs copies into the caches directory under
    /// fileName.
    /// </summary>
    static string platformBooksFile = "platfrombooks.xml";

    /// <summary>
    /// Matched by GetCurrentBook against BookDescr.sceneName, not against the book name.
    /// </summary>
    public string currentBook = "Princess";

    public string currency = string.Empty;

    public bool inProgress = false; // Just in development

    /// <summary>
    /// These five fields are set by Initialize from the stand-alone book; if several books are
    /// stand-alone, the last one in the file wins.
    /// </summary>
    public string standAloneBook = string.Empty;
    public string standAloneURL = string.Empty;
    public string titleImagePath = string.Empty;
    public string coverFaceImagePath = string.Empty;
    public string coverLeftSideImagePath = string.Empty;

    /// <summary>
    /// Copied from the default platform in Initialize, before the catalogue is read.
    /// </summary>
    public string buyAllInAppID = string.Empty;

    public string rateUsUrl = string.Empty;

    public int buyAllInAppPrice = 0;
    public float buyAllInAppUSDPrice = 0;
    /// <summary>
    /// Both totals are recomputed from scratch by SetPrices.
    /// </summary>
    public float totalBuyedPrice;
    public float totalUnbuyedPrice;

    public string zipsDownloadUrl;
    public string zipsDownloadLocalUrl;

    /// <summary>
    /// Set by GetMaxMinInapps; both stay null until inAppList has at least one item, and
    /// GetRightInApp needs them set.
    /// </summary>
    public PurchasableItem minInApp;
    public PurchasableItem maxInApp;
    /// <summary>
    /// Selects the A/B test group of in-app items; group 0 is also the fallback group in
    /// FillInAppList.
    /// </summary>
    private int inAppsAbTestIndex;

    public BookDescr.MenuType menuType;

    /// <summary>
    /// True when no SyncWithParse is running; a call that finds it false only sets isCancelReceived
    /// so the running sync starts over.
    /// </summary>
    private bool isSyncComplete = true;

    /// <summary>
    /// In the editor this initializes only in play mode; on devices it always does. The observer
    /// lets billing readiness refill the in-app list.
    /// </summary>
    public override void Init()
    {
        if (inProgress)
        {
            Singleton<BookStorePrefs>.instance.SetFloat("SoundForEvents", 1.0f);
            Singleton<BookStorePrefs>.instance.SetInt("Book_is_Free", 0);
            Singleton<BookStorePrefs>.instance.Save();
        }

        base.Init();
        if (Application.isEditor == false || Application.isPlaying)
        {
            Initialize();
        
            Singleton<NotificationCenter>.instance.AddObserver(this, "OnBillingInited");
        }
    }

    /// <summary>
    /// GetEnabledBooks returns a new list holding the same BookDescr objects, so setting coinsCost
    /// here changes currentBooks directly. UpdateBooks only notifies and recomputes totals; the new
    /// price reaches disk on a later SaveBooks, such as the one on quit.
    /// </summary>
    public void SetPrice(string prodID, int price)
    {
        List<BookDescr> currentBooks = GetEnabledBooks();
        for (int i = 0; i < currentBooks.Count; i++)
        {
            if (currentBooks[i].productId == prodID)
            {
                currentBooks[i].coinsCost = price;
            }
        }

        UpdateBooks(currentBooks, true);
    }

    /// <summary>
    /// Counts books that are not enabled, not stand-alone and not coming soon, which is the same
    /// filter as GetPromoBooks, so the result equals GetPromoBooks().Count.
    /// </summary>
    public int getAdvBannerBooksCount()
    {
        int count = 0;
        foreach (BookDescr item in Singleton<BooksManager>.instance.GetBooks())
        {
            if (item.isStandAlone)
            {
                continue;
            }

            if (item.enable)
            {
                continue;
            }

            if (item.isComingSoon)
            {
                continue;
            }

            count++;
        }

        return count;
    }

    /// <summary>
    /// Counts owned books that are neither downloaded nor coming soon. It reads isDownloaded as
    /// last set by Initialize or checkDownloadState and does not refresh it.
    /// </summary>
    public int getUndownloadedBooksCount()
    {
        int count = 0;
        foreach (BookDescr item in currentBooks)
        {
            if (!item.isDownloaded)
            {
                if (!item.isComingSoon)
                {
                    if (item.isFree)
                    {
                        count++;
                    }
                }
                    
            }
        }
        return count;
    }

    /// <summary>
    /// With force the existing working file is deleted first, so the seed always replaces it;
    /// without force an existing file is kept. On iOS the seed is read from the Raw data folder,
    /// elsewhere from StreamingAssets.
    /// </summary>
    void CopyFileIntoDocs(bool force = false)
    {
        string xmlfile = Path.Combine(Singleton<iOSBinding>.instance.GetCachesDirectory(), fileName);

        if (force && File.Exists(xmlfile))
        {
            File.Delete(xmlfile);
        }

        if (File.Exists(xmlfile) == false)
        {
            Singleton<iOSBinding>.instance.Log("Copy file");
            string xmlsourcepath;
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                xmlsourcepath = Path.Combine(Application.dataPath + "/Raw/", platformBooksFile);
            }
            else
            {
                xmlsourcepath = Path.Combine(Application.streamingAssetsPath, platformBooksFile);
            }

            // A path containing "://" cannot be read with File, so it is fetched with WWW and
            // waited on synchronously until isDone.
            if (xmlsourcepath.Contains("://"))
            {
                // Android
                WWW www = new WWW(xmlsourcepath);
                while (!www.isDone) ;

                // Both error paths only log, leaving no working file for Initialize to read.
                if (string.IsNullOrEmpty(www.error))
                {
                    File.WriteAllBytes(xmlfile, www.bytes);
                }
                else
                {
                    Singleton<iOSBinding>.instance.Log("ERROR: the XML file named " + fileName + " doesn't exist in the StreamingAssets Folder, please copy it there.");
                }
            }
            else if (File.Exists(xmlsourcepath))
            {
                File.Copy(xmlsourcepath, xmlfile, true);
            }
            else
            {
                Singleton<iOSBinding>.instance.Log("ERROR: the XML file named " + fileName + " doesn't exist in the StreamingAssets Folder, please copy it there.");
            }
        }
    }
    /// <summary>
    /// Listeners that UpdateNotify invokes after the catalogue changes.
    /// </summary>
    public Action OnUpdated;

    public void UpdateNotify()
    {
        if (OnUpdated != null)
        {
            Singleton<iOSBinding>.instance.Log("UpdateNotify");
            OnUpdated();
        }
    }

    /// <summary>
    /// isQueryComplete and isCancelReceived are set from the Parse task continuations and from
    /// SyncWithParse, and polled each frame by that coroutine.
    /// </summary>
    bool isQueryComplete = false;
    bool isCancelReceived = false;

    /// <summary>
    /// Stops ForceSyncUserCoroutine from running twice at once.
    /// </summary>
    bool isForceSyncInProgress = false;

    /// <summary>
    /// Only the isFree flag is merged, with OR, into the first catalogue book with the same
    /// productId: stored false and incoming true gives true, while stored true and incoming false
    /// stays true, so ownership is never revoked here. Saving writes currentBooks encrypted and
    /// passes the owned names to the native side.
    /// </summary>
    public void UpdateBook(BookDescr book, bool withNotfication, bool withSave = true)
    {
        if (book != null)
        {
            for (int i = 0; i < currentBooks.Count; i++)
            {
                if (currentBooks[i].productId == book.productId){
                    currentBooks[i].isFree |= book.isFree;
                    break;
                }
                
            }
        }

        if (withSave)
        {
            SaveBooks(currentBooks, true);
        }

        if (withNotfication)
        {
            UpdateNotify();
        }
        
        SetPrices();
    }

    /// <summary>
    /// Product IDs of books still on sale: neither coming soon nor owned.
    /// </summary>
    public List<string> getBooksID() {
        List<string> ret = new List<string>();
        for (int i = 0; i < currentBooks.Count; i++) {
            if (!currentBooks[i].isComingSoon && !currentBooks[i].isFree) {
                ret.Add(currentBooks[i].productId);
            }
        }
        return ret;
    }

    /// <summary>
    /// Each book is merged without saving or notifying, then listeners are notified once. Nothing
    /// is written to disk here, so callers that need the change kept call SaveBooks themselves.
    /// </summary>
    public void UpdateBooks(List<BookDescr> books, bool withNotfication)
    {
        for (int i = 0; i < books.Count; i++)
        {
            UpdateBook (books[i], false, false);
        }

        if (withNotfication)
        {
            UpdateNotify();
        }

        SetPrices();
    }

    /// <summary>
    /// Sums coinsCost over enabled books that are not pre-open: owned books go into
    /// totalBuyedPrice, unowned ones into totalUnbuyedPrice unless coming soon or stand-alone.
    /// Example: enabled books costing 10 owned, 20 unowned and 30 unowned but coming soon give 10
    /// and 20.
    /// </summary>
    void SetPrices()
    {
        totalBuyedPrice = 0;
        totalUnbuyedPrice = 0;

        BookDescr bookToProcess = null;

        for (int i = 0; i < currentBooks.Count; i++)
        {
            bookToProcess = currentBooks[i];
            // The two ifs nest, so a pre-open book is never counted, even when it is enabled.
            if (!bookToProcess.isPreOpen)
            if (bookToProcess.enable)
            {
                if (bookToProcess.isFree)
                {
                    totalBuyedPrice += bookToProcess.coinsCost;
                }
                else
                {
                    if (!(bookToProcess.isComingSoon || bookToProcess.isStandAlone))
                    {
                        totalUnbuyedPrice += bookToProcess.coinsCost;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Null until Initialize; SaveBooks replaces it with whatever list it is given. GetBooks
    /// returns this same list, so callers share and can change it.
    /// </summary>
    private List<BookDescr> currentBooks = null;

    public List<BookDescr> GetBooks()
    {
        return currentBooks;
    }
    
    /// <summary>
    /// Picks the in-app item whose coinsCost is closest to coinsToBuyAll; on a tie the cheaper item
    /// wins. Example with packs 100, 300 and 500: a request of 250 gives offsets 150, 50 and 250,
    /// so 300; a request of 200 ties 100 and 300 at offset 100 and keeps 100. Only offsets below
    /// maxInApp.coinsCost can replace the start value, so a request of 1200 keeps maxInApp.
    /// Requests below the smallest pack return null.
    /// </summary>
    public PurchasableItem GetRightInApp(int coinsToBuyAll)
    {
        if (coinsToBuyAll < minInApp.coinsCost)
        {
            return null;
        }

        PurchasableItem rightInApp = maxInApp;
        int minOffsetSize = maxInApp.coinsCost;

        foreach (PurchasableItem item in inAppList)
        {
            if (Mathf.Abs(item.coinsCost - coinsToBuyAll) < minOffsetSize)
            {
                rightInApp = item;
                minOffsetSize = Mathf.Abs(item.coinsCost - coinsToBuyAll);
            }
            else if (Mathf.Abs(item.coinsCost - coinsToBuyAll) == minOffsetSize && rightInApp.coinsCost > item.coinsCost)
            {
                rightInApp = item;
            }
        }

        return rightInApp;
    }

    /// <summary>
    /// Returns enabled books, plus stand-alone ones when withStandAlone is set, after refreshing
    /// their isDownloaded flags from disk.
    /// </summary>
    public List<BookDescr> GetEnabledBooks(bool withStandAlone = false)
    {
        List<BookDescr> ret = new List<BookDescr>();
        foreach (BookDescr book in currentBooks)
        {
			if (book.enable || (withStandAlone && book.isStandAlone))
            {
                ret.Add(book);
            }
        }

        checkDownloadState(ret);
        return ret;
    }

    /// <summary>
    /// Refreshes download state for the whole catalogue first, so the filter uses what is on disk
    /// now.
    /// </summary>
    public List<BookDescr> GetPreOpenNotDownloadedBooks()
    {
        List<BookDescr> ret = new List<BookDescr>();
        checkDownloadState(currentBooks);

        foreach (BookDescr book in currentBooks)
        {
            if (book.isPreOpen && !book.isDownloaded)
            {
                ret.Add(book);
            }
        }

        return ret;
    }

    /// <summary>
    /// Unlike GetEnabledBooks, this does not refresh isDownloaded.
    /// </summary>
    public List<BookDescr> GetPromoBooks()
    {
        List<BookDescr> ret = new List<BookDescr>();
        foreach (BookDescr book in currentBooks)
        {
            if (!book.enable && !book.isComingSoon && !book.isStandAlone)
            {
                ret.Add(book);
            }
        }

        return ret;
    }

    /// <summary>
    /// A book counts as downloaded only if every cache directory for its scene is non-empty; the
    /// first empty one marks it not downloaded. A book with no cache directories at all is marked
    /// downloaded.
    /// </summary>
    public void checkDownloadState(List<BookDescr> books)
    {
        List<string> dirs; 
        foreach (BookDescr book in books)
        {
            bool callDownload = true;
            dirs = Singleton<DownloadBinding>.instance.getCacheDirectoriesForBoook(book.sceneName);
            for(int i =0; i < dirs.Count; i++){
                if (DownloadBinding.IsDirectoryEmpty(dirs[i]))
                {
                    callDownload = false;
                    break;
                }
            }
            book.isDownloaded = callDownload;
        }
    }

    /// <summary>
    /// Recursively deletes every non-empty cache directory of every book. The isDownloaded flags
    /// are left as they were until the next checkDownloadState.
    /// </summary>
    public void checkVersion(){
        
        Debug.Log("checkVersion");
        foreach (BookDescr book in currentBooks){
            List<string> dirs = Singleton<DownloadBinding>.instance.getCacheDirectoriesForBoook(book.sceneName);
            for(int i =0; i < dirs.Count; i++){
                if (!DownloadBinding.IsDirectoryEmpty(dirs[i]))
                {
                    Debug.Log("Deleting " + dirs[i]);
                    Directory.Delete(dirs[i], true);
                }
            }
        }
	}

    /// <summary>
    /// Counts owned books, since isFree marks ownership throughout this class.
    /// </summary>
    public int getOpenBooksCount()
    {
        int res = 0;
        for (int i = 0; i < currentBooks.Count; i++) {
            if (currentBooks[i].isFree) {
                res += 1;
            }
        }

        return res;
    }

    /// <summary>
    /// Joins the names of owned books with ';'; SaveBooks passes this string to the native side.
    /// </summary>
    public string getOpenBooksName()
    {
        string res = string.Empty;
        for (int i = 0; i < currentBooks.Count; i++) {
            if (currentBooks[i].isFree) {
                res += (i == 0?string.Empty:";") + currentBooks[i].name;
            }
        }

        return res;
    }

    /// <summary>
    /// Returns the first book with this product ID, or null.
    /// </summary>
    public BookDescr GetBookByProductID(string productID)
    {
        foreach (BookDescr book in currentBooks)
        {
            if (book.productId == productID)
            {
                return book;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the first book whose sceneName equals currentBook, or null.
    /// </summary>
    public BookDescr GetCurrentBook()
    {
        foreach (BookDescr book in currentBooks)
        {
            if (book.sceneName == currentBook)
            {
                return book;
            }
        }
        return null;
    }

    /// <summary>
    /// Writes books/&lt;platform id&gt;/book elements with one child element per field. Booleans
    /// are written as "True" or "False" because getBooksDescrFromXml treats only the exact text
    /// "True" as true. Afterwards currentBooks becomes the given list, so passing any other list
    /// replaces the catalogue.
    /// </summary>
    public void SaveBooks(List<BookDescr> books, bool withEncryption = false)
    {
        Platforms platformToSave = PlatformsManager.sharedObject().GetDefaultPlatform();

        string actualFile = Path.Combine(Singleton<iOSBinding>.instance.GetCachesDirectory(), fileName);

        XmlDocument newDoc = new XmlDocument();
        var rootNode = newDoc.CreateElement("books");
        newDoc.AppendChild(rootNode);

        // Only the default platform's node is written; getBooksDescrFromXml later selects books by
        // this element name.
        var newPlatformNode = newDoc.CreateElement(platformToSave.id);
        rootNode.AppendChild(newPlatformNode);

        for (int i = 0; i < books.Count; i++)
        {
            // Books with an empty name are left out of the file.
            if (books[i].name == "")
            {
                continue;
            }

            var newNode = newDoc.CreateElement("book");
            newPlatformNode.AppendChild(newNode);

            var sceneNameNode = newDoc.CreateElement("sceneName");
            sceneNameNode.InnerText = books[i].sceneName;
            newNode.AppendChild(sceneNameNode);

            var bookIndex = newDoc.CreateElement("index");
            bookIndex.InnerText = books[i].index.ToString();
            newNode.AppendChild(bookIndex);
            
            var xmlNameNode = newDoc.CreateElement("xmlName");
            xmlNameNode.InnerText = books[i].xmlName;
            newNode.AppendChild(xmlNameNode);

            var productIdNode = newDoc.CreateElement("productId");
            productIdNode.InnerText = books[i].productId;
            newNode.AppendChild(productIdNode);

            var bookIconNameNode = newDoc.CreateElement("iconPath");
            bookIconNameNode.InnerText = books[i].iconPath;
            newNode.AppendChild(bookIconNameNode);

            var bookIconHoverNameNode = newDoc.CreateElement("hoverIconPath");
            bookIconHoverNameNode.InnerText = books[i].hoverIconPath;
            newNode.AppendChild(bookIconHoverNameNode);

            var bookOnShelfNormalNode = newDoc.CreateElement("bookOnShelfNormal");
            bookOnShelfNormalNode.InnerText = books[i].bookOnShelfNormal;
            newNode.AppendChild(bookOnShelfNormalNode);

            var bookOnShelfHoverNode = newDoc.CreateElement("bookOnShelfHover");
            bookOnShelfHoverNode.InnerText = books[i].bookOnShelfHover;
            newNode.AppendChild(bookOnShelfHoverNode);

            var bookTitleImageNode = newDoc.CreateElement("titleImage");
            bookTitleImageNode.InnerText = books[i].titleImage;
            newNode.AppendChild(bookTitleImageNode);

            var bookMenuTypeNode = newDoc.CreateElement("menuType");
            bookMenuTypeNode.InnerText = books[i].menuType.ToString();
            newNode.AppendChild(bookMenuTypeNode);

            var bookCoverFaceImage = newDoc.CreateElement("coverFaceImage");
            bookCoverFaceImage.InnerText = books[i].coverFaceImage;
            newNode.AppendChild(bookCoverFaceImage);

            var bookCoverLeftSideImage = newDoc.CreateElement("coverLeftSideImage");
            bookCoverLeftSideImage.InnerText = books[i].coverLeftSideImage;
            newNode.AppendChild(bookCoverLeftSideImage);

            var bookStandAloneUrlNode = newDoc.CreateElement("standAloneUrl");
            bookStandAloneUrlNode.InnerText = books[i].standAloneUrl;
            newNode.AppendChild(bookStandAloneUrlNode);

            var bookBuyBookBannerPathNode = newDoc.CreateElement("buyBookBannerPath");
            bookBuyBookBannerPathNode.InnerText = books[i].buyBookBannerPath;
            newNode.AppendChild(bookBuyBookBannerPathNode);

            var bookStarDustBannerPathNode = newDoc.CreateElement("starDustBannerPath");
            bookStarDustBannerPathNode.InnerText = books[i].starDustBannerPath;
            newNode.AppendChild(bookStarDustBannerPathNode);
            
            var strokeColor = newDoc.CreateElement("strokeColor");
            // Read back on load with StrokeColor.ParseFromString.
            strokeColor.InnerText = books[i].strokeColor.ToString();
            newNode.AppendChild(strokeColor);

            var bookNameNode = newDoc.CreateElement("name");
            bookNameNode.InnerText = books[i].name;
            newNode.AppendChild(bookNameNode);

            var coinsCostNode = newDoc.CreateElement("coinsCost");
            coinsCostNode.InnerText = books[i].coinsCost.ToString();
            newNode.AppendChild(coinsCostNode);

            var usdCostNode = newDoc.CreateElement("usdCost");
            // Read back with float.Parse; both this ToString and that parse use the current
            // culture.
            usdCostNode.InnerText = books[i].usdCost.ToString();
            newNode.AppendChild(usdCostNode);

            var bookIsFreeNode = newDoc.CreateElement("isFree");
            if (books[i].isFree)
            {
                bookIsFreeNode.InnerText = "True";
            }
            else
            {
                bookIsFreeNode.InnerText = "False";
            }
            newNode.AppendChild(bookIsFreeNode);

            var bookIsEnableNode = newDoc.CreateElement("enable");
            if (books[i].enable)
            {
                bookIsEnableNode.InnerText = "True";
            }
            else
            {
                bookIsEnableNode.InnerText = "False";
            }
            newNode.AppendChild(bookIsEnableNode);

            var bookIsPreOpenNode = newDoc.CreateElement("isPreOpen");
            if (books[i].isPreOpen)
            {
                bookIsPreOpenNode.InnerText = "True";
            }
            else
            {
                bookIsPreOpenNode.InnerText = "False";
            }
            newNode.AppendChild(bookIsPreOpenNode);

            var bookIsDownloadedNode = newDoc.CreateElement("isDownloaded");
            if (books[i].isDownloaded)
            {
                bookIsDownloadedNode.InnerText = "True";
            }
            else
            {
                bookIsDownloadedNode.InnerText = "False";
            }
            newNode.AppendChild(bookIsDownloadedNode);

            var bookIsComingNode = newDoc.CreateElement("isComingSoon");
            if (books[i].isComingSoon)
            {
                bookIsComingNode.InnerText = "True";
            }
            else
            {
                bookIsComingNode.InnerText = "False";
            }
            newNode.AppendChild(bookIsComingNode);

            var bookIsStandAloneNode = newDoc.CreateElement("isStandAlone");
            if (books[i].isStandAlone)
            {
                bookIsStandAloneNode.InnerText = "True";
            }
            else
            {
                bookIsStandAloneNode.InnerText = "False";
            }
            newNode.AppendChild(bookIsStandAloneNode);
			
				
			var isWeeklyOpen = newDoc.CreateElement("isWeeklyOpen");
            if (books[i].isWeeklyOpen){
                isWeeklyOpen.InnerText = "True";
            } else {
                isWeeklyOpen.InnerText = "False";
            }
            newNode.AppendChild(isWeeklyOpen);
        }
        // The key Initialize stored in prefs, so the file is written with the per-install key.
        string cryptoKey = Singleton<BookStorePrefs>.instance.GetString("CryptoKey");
        if (withEncryption) {
            Cryptography crypt = new Cryptography();
            crypt.SetKey(cryptoKey);
            string str = crypt.EncryptStringData(newDoc.InnerXml);
            // StreamWriter overwrites the whole file with the encrypted text.
            StreamWriter writeStrim  = new StreamWriter(actualFile);
            writeStrim.Write(str);
            writeStrim.Flush();
            writeStrim.Close();
        } else {
            newDoc.Save(actualFile);
        }
        currentBooks = books;

        // Owned book names go to the native side after every save.
        Singleton<iOSBinding>.instance.SyncBooks(getOpenBooksName());
    }

    /// <summary>
    /// The next Initialize finds no working file and reseeds it from the bundle through
    /// CopyFileIntoDocs. FileInfo.Delete does nothing if the file is already gone.
    /// </summary>
    public void DeleteXmlInDocs()
    {
        string actualFile = Path.Combine(Singleton<iOSBinding>.instance.GetCachesDirectory(), fileName);

        FileInfo file = new FileInfo(actualFile);
        file.Delete();
    }

    /// <summary>
    /// True when either preference key holds the value "full".
    /// </summary>
    private bool IsFull(string id1, string id2) {
        return Singleton<BookStorePrefs>.instance.GetString(id1) == "full" || Singleton<BookStorePrefs>.instance.GetString(id2) == "full";
    }

    /// <summary>
    /// Runs once per install, guarded by the "SyncWithOldBookstore" preference key: it marks books
    /// as owned when older preference keys show them bought. Dictionary.Add throws if two catalogue
    /// books share a productId.
    /// </summary>
    private void SyncWithOldBookstore() {
        if (!Singleton<BookStorePrefs>.instance.HasKey("SyncWithOldBookstore")) {

            Dictionary<string, BookDescr> newBooks = new Dictionary<string, BookDescr>();
            foreach (BookDescr book in currentBooks) {
                newBooks.Add(book.productId, book);
            }

            string[] oldIDs = {"com.dorvitia.bookstore.threebears", "com.dorvitia.bookstore.sevengoats",
                "com.dorvitia.bookstore.spinners", "com.dorvitia.bookstore.turnip",
                "com.dorvitia.bookstore.princess", "com.dorvitia.bookstore.threepigs"};

            // These entries equal newIDs one for one, so IsFull also accepts "full" stored under
            // the new ID itself.
            string[] oldIDs2 = {"com.dorvitia.bookstorenew.three_bears", "com.dorvitia.bookstorenew.seven_goats",
                "com.dorvitia.bookstorenew.three_spinners", "com.dorvitia.bookstorenew.the_turnip",
                "com.dorvitia.bookstorenew.the_princess", "com.dorvitia.bookstorenew.three_pigs"};

            string[] newIDs = {"com.dorvitia.bookstorenew.three_bears", "com.dorvitia.bookstorenew.seven_goats",
                "com.dorvitia.bookstorenew.three_spinners", "com.dorvitia.bookstorenew.the_turnip",
                "com.dorvitia.bookstorenew.the_princess", "com.dorvitia.bookstorenew.three_pigs"};

            // The indexer throws KeyNotFoundException if a mapped new ID is not in the catalogue,
            // so all six must be present; the loop below checks with ContainsKey first.
            for (int i = 0; i < oldIDs.Length; i++) {
                if (IsFull(oldIDs[i], oldIDs2[i])) {
                    newBooks[newIDs[i]].isFree = true;
                }
            }

            if (Singleton<BookStorePrefs>.instance.HasKey("userBooks")) {
                string userBookstring = Singleton<BookStorePrefs>.instance.GetString("userBooks");
                // "userBooks" holds old product IDs separated by ';'; empty entries are dropped,
                // and IDs without a mapping are ignored.
                string[] userBookStringSplit = userBookstring.Split(new char[]{';'}, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < userBookStringSplit.Length; i++) {
                    if (userBookStringSplit[i] == "com.dorvitia.bookstore.threebears" &&
                        newBooks.ContainsKey("com.dorvitia.bookstorenew.three_bears")) {
                        newBooks["com.dorvitia.bookstorenew.three_bears"].isFree = true;
                    } else if (userBookStringSplit[i] == "com.dorvitia.bookstore.sevengoats" &&
                        newBooks.ContainsKey("com.dorvitia.bookstorenew.seven_goats")) {
                        newBooks["com.dorvitia.bookstorenew.seven_goats"].isFree = true;
                    } else if (userBookStringSplit[i] == "com.dorvitia.bookstore.spinners" &&
                        newBooks.ContainsKey("com.dorvitia.bookstorenew.three_spinners")) {
                        newBooks["com.dorvitia.bookstorenew.three_spinners"].isFree = true;
                    } else if (userBookStringSplit[i] == "com.dorvitia.bookstore.turnip" &&
                        newBooks.ContainsKey("com.dorvitia.bookstorenew.the_turnip")) {
                        newBooks["com.dorvitia.bookstorenew.the_turnip"].isFree = true;
                    } else if (userBookStringSplit[i] == "com.dorvitia.bookstore.princess" &&
                        newBooks.ContainsKey("com.dorvitia.bookstorenew.the_princess")) {
                        newBooks["com.dorvitia.bookstorenew.the_princess"].isFree = true;
                    } else if (userBookStringSplit[i] == "com.dorvitia.bookstore.threepigs" &&
                        newBooks.ContainsKey("com.dorvitia.bookstorenew.three_pigs")) {
                        newBooks["com.dorvitia.bookstorenew.three_pigs"].isFree = true;
                    }
                }
            }

            // The dictionary holds the same objects as the list, so this keeps each book in place;
            // the isFree changes are already on those objects.
            for (int i = 0; i < currentBooks.Count; i++) {
                currentBooks[i] = newBooks[currentBooks[i].productId];
            }

            // The flag is written only after every step above has run, so an exception leaves the
            // migration to run again on the next launch.
            Singleton<BookStorePrefs>.instance.SetString("SyncWithOldBookstore", "synchronized");
            Singleton<BookStorePrefs>.instance.Save();
        }
    }

    /// <summary>
    /// Without initialized billing the list comes from the local configuration without store
    /// prices; otherwise it comes from Billing.
    /// </summary>
    private void OnBillingInited()
    {
        if(Singleton<Billing>.instance.initialized == false)
        {
            FillInAppListFromLocal();
        }else
        {
            FillInAppList();
        }

        Platforms platformToSave = PlatformsManager.sharedObject().GetDefaultPlatform();
    }

    /// <summary>
    /// Loads the Unibill configuration and takes the item group for inAppsAbTestIndex.
    /// </summary>
    void FillInAppListFromLocal()
    {
        Unibill.Impl.UnibillConfiguration ubiConfig;
        
        Unibill.Impl.RemoteConfigManager remoteConfigManager =  new Unibill.Impl.RemoteConfigManager(new Uniject.Impl.UnityResourceLoader(), new Uniject.Impl.UnityPlayerPrefsStorage(), new Uniject.Impl.UnityLogger(), Application.platform);
        ubiConfig = remoteConfigManager.Config;

        inAppList = ubiConfig.abTestItems[inAppsAbTestIndex];
        
        foreach (PurchasableItem purchasableItem in inAppList)
        {
            // Clears the localized price fields, so these items carry no store price or currency
            // symbol.
            purchasableItem.isoCurrencySymbol = string.Empty;
            purchasableItem.priceInLocalCurrency = 0;
        }
        
        GetMaxMinInapps();
    }

    void FillInAppList()
    {
        inAppList.Clear();
        // Items are filtered again by abTestIndex, so only items of the selected group are kept.
        List<PurchasableItem> items = Singleton<Billing>.instance.GetPurchasableItemsByABTestIndex(inAppsAbTestIndex);
        foreach (PurchasableItem purchasableItem in items)
        {
            if (purchasableItem.abTestIndex == inAppsAbTestIndex)
            {
                inAppList.Add(purchasableItem);
            }
        }

        // If the selected group has no items, group 0 is used instead.
        if (inAppList.Count == 0)
        {
            items = Singleton<Billing>.instance.GetPurchasableItemsByABTestIndex(0);
            foreach (PurchasableItem purchasableItem in items)
            {
                inAppList.Add(purchasableItem);
            }
        }

        GetMaxMinInapps();
    }

    /// <summary>
    /// One pass with strict comparisons, so on equal coinsCost the first item wins. An empty list
    /// leaves minInApp and maxInApp as they were.
    /// </summary>
    void GetMaxMinInapps()
    {
        int minCoins = int.MaxValue;
        int maxCoins = int.MinValue;

        foreach (PurchasableItem purchasableItem in inAppList)
        {
            if (purchasableItem.coinsCost > maxCoins)
            {
                maxCoins = purchasableItem.coinsCost;
                maxInApp = purchasableItem;
            }

            if (purchasableItem.coinsCost < minCoins)
            {
                minCoins = purchasableItem.coinsCost;
                minInApp = purchasableItem;
            }
        }
    }

    /// <summary>
    /// The order matters: the working file must exist before it is read, and platform fields and
    /// the in-app list are set before the catalogue loads.
    /// </summary>
    void Initialize()
    {
        Platforms platformToSave = PlatformsManager.sharedObject().GetDefaultPlatform();

        CopyFileIntoDocs();


        buyAllInAppID = platformToSave.buyAllInAppID;
        zipsDownloadUrl = platformToSave.zipBundlesPath;
        zipsDownloadLocalUrl = platformToSave.zipBundlesLocalPath;
        buyAllInAppPrice = platformToSave.buyAllInAppPrice;
		buyAllInAppUSDPrice = platformToSave.buyAllInAppUSDPrice;
        rateUsUrl = platformToSave.rateUsUrl;

        OnBillingInited();

        currentBooks = new List<BookDescr>();

        List<BookDescr> bookFromXML = null;

        // Without a stored key the file is decrypted with this default; the check further down
        // then creates a per-install key, and SaveBooks at the end re-encrypts with it.
        string cryptoKey = "YOUR_DEFAULT_CRYPTO_KEY";
        if (Singleton<BookStorePrefs>.instance.HasKey("CryptoKey")) {
            cryptoKey = Singleton<BookStorePrefs>.instance.GetString("CryptoKey");
        }
        // Repeats while parsing throws XmlException; each retry reseeds the file from the bundle
        // and goes back to the default key.
        bool ready = false;
        while (!ready) {
            ready = true;

            string actualFile = Path.Combine(Singleton<iOSBinding>.instance.GetCachesDirectory(), fileName);
            StreamReader readerStream = new StreamReader(actualFile);
            string text = readerStream.ReadToEnd();
            readerStream.Close();

            // A decryption failure is only logged and the text is parsed as read, which is how an
            // unencrypted seed file loads.
            try {
                Cryptography crypt = new Cryptography();
                crypt.SetKey(cryptoKey);
                text = crypt.DecryptStringData(text);
            } catch (Exception ex) {
                Singleton<iOSBinding>.instance.Log("Error crypt: " + ex.StackTrace + " / " + ex.ToString() + " / " + ex.Message);
            }

            if (cryptoKey == "YOUR_DEFAULT_CRYPTO_KEY"){
                // The new key is "vIo" plus a fresh GUID with every '-' replaced by "$#"; it is
                // saved at once so SaveBooks can read it.
                string guid = Guid.NewGuid().ToString().Replace("-","$#");
                cryptoKey = "vIo" + guid;

                Singleton<BookStorePrefs>.instance.SetString("CryptoKey",cryptoKey);
                Singleton<BookStorePrefs>.instance.Save();
            }

            try {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(text);

                string currentPlatformID = platformToSave.id;
                bookFromXML = getBooksDescrFromXml(doc, currentPlatformID);

                // No books for this platform: the working file is deleted and Initialize starts
                // over from the copy step, which reseeds it.
                if (bookFromXML.Count == 0 && File.Exists(actualFile)) {
                    File.Delete(actualFile);

                    Initialize();
                    return;
                }
            } catch (System.Xml.XmlException ex) {
                Singleton<iOSBinding>.instance.Log("Error parsing xml: " + ex.StackTrace + " / " + ex.ToString() + " / " + ex.Message);

                // Reseeding with force and resetting the key makes the next pass parse the bundled
                // file, which then gets a fresh key again.
                CopyFileIntoDocs(true);
                cryptoKey = "YOUR_DEFAULT_CRYPTO_KEY";
                ready = false;
            }
        }
        currentBooks = bookFromXML;

        // IsBookDownloaded can only set isDownloaded to true here; a stored true value is never
        // cleared.
        foreach (var item in currentBooks)
        {
            if (DownloadBinding.IsBookDownloaded(item))
            {
                item.isDownloaded = true;
            }

            if (item.isStandAlone)
            {
                standAloneBook = item.sceneName;
                standAloneURL = item.standAloneUrl;
                titleImagePath = item.titleImage;

                menuType = item.menuType;
                coverFaceImagePath = item.coverFaceImage;
                coverLeftSideImagePath = item.coverLeftSideImage;
            }
        }

        // The migrations change isFree before SetPrices, so the totals include migrated ownership;
        // the list is then sorted by index and saved with the current key.
        SyncWithOldBookstore();
        SyncWithOldBookDescr();
        SetPrices();
        currentBooks.Sort(CompareBookDescr);

        SaveBooks(currentBooks, true);
    }

    /// <summary>
    /// Fetches and stores the user's email only when userID is positive and no email is stored yet.
    /// </summary>
    IEnumerator GetUserEmail()
    {
        int userid = Singleton<UserData>.instance.userID;
        string appname = Singleton<ConstantsManager>.instance.GetConstant("UserAuthenticationAppName");

		if (userid > 0 && Singleton<BookStorePrefs>.instance.GetString("useremail", string.Empty) == string.Empty)
		{
			WWWForm f = new WWWForm();
			f.AddField("userid", userid.ToString());
			f.AddField("app_name", appname);
			
			WWW www = new WWW("http://bookshop.example/wp-content/plugins/user_ext/json/info.php",f);
			yield return www;

			// A network error or a reply without an email field ends the coroutine without storing
			// anything.
			try {
				if (www.error != null) {
					yield break;
				}

				Hashtable result = JSON.JsonDecode(www.text) as Hashtable;

				string email = result["email"].ToString();
				Singleton<BookStorePrefs>.instance.SetString("useremail", email);
				Singleton<BookStorePrefs>.instance.Save();
			} catch {
				yield break;
			}
		}
    }

    public void SyncUser()
    {
        StartCoroutine(ForceSyncUserCoroutine());
    }

    /// <summary>
    /// Loads the user through HistoryManager.GetUserPo and then runs SyncWithParse, one forced sync
    /// at a time.
    /// </summary>
    private IEnumerator ForceSyncUserCoroutine()
    {
        if (isForceSyncInProgress == true)
        {
            yield break;
        }

		isForceSyncInProgress = true;
        /*forced sycn with parse*/
        yield return StartCoroutine(Singleton<HistoryManager>.instance.GetUserPo());
		yield return StartCoroutine (SyncWithParse ());
		isForceSyncInProgress = false;
    }

    public IEnumerator SyncWithParse()
    {
		// A second call while a sync runs sets isCancelReceived and returns; the running sync
		// restarts once its query is done, so it uses the newest local state.
		if (isSyncComplete == false) {
			isCancelReceived = true;
			yield break;
		} else {
			isSyncComplete = false;
			isQueryComplete = false;
			isCancelReceived = false;
		}

        // Polls once per frame until there is a connection and HistoryManager has a user.
        while (!Singleton<iOSBinding>.instance.hasInternetConnection())
        {
            yield return null;
        }

        Singleton<iOSBinding>.instance.Log("SyncWithParse start");

        while (Singleton<HistoryManager>.instance.User == null)
        {
            yield return null;
        }

        ParseObject user = Singleton<HistoryManager>.instance.User;

        ParseObject booksOfBookstore = new ParseObject("Bookstore");

        int count = 0;
        // Looks up the user's single "Bookstore" object: first a count, then, if any exist, the
        // first one.
        ParseQuery<ParseObject> query = ParseObject.GetQuery("Bookstore").WhereEqualTo("user", user);
        bool isQueryFailed = false;
        // The continuations only set flags and results; the coroutine polls isQueryComplete and
        // reads them on the next frames.
        query.CountAsync().ContinueWith(t =>
            {
                if (t.IsFaulted || t.IsCanceled)
                {
                    isQueryFailed = true;
                    isQueryComplete = true;
                    return;
                }
                count = t.Result;
                // With no object isQueryComplete is set at once and booksOfBookstore stays the new
                // object created above.
                if (count == 0)
                {
                    isQueryComplete = true;
                }
                else
                {
                    query.FirstAsync().ContinueWith(m =>
                    {
                        if (m.IsFaulted || m.IsCanceled)
                        {
                            isQueryFailed = true;
                        }
                        else
                        {
                            booksOfBookstore = m.Result;
                        }
                        isQueryComplete = true;
                    }
                    );
                }
            }
        );

        while (isQueryComplete == false)
        {
            yield return null;
        }

        // A cancel received during the query restarts the sync from scratch. The flags are reset
        // first so the new run does not take the cancel branch itself.
        if (isCancelReceived)
        {
            isCancelReceived = false;
            isQueryComplete = false;
            isSyncComplete = true;
            StartCoroutine(SyncWithParse());
            yield break;
        }

        

        // A failed query resets the flags and ends the sync without saving, so the next call can
        // start again.
        if (isQueryFailed)
        {
            isQueryComplete = false;
            isSyncComplete = true;
            yield break;
        }

        int userSpentCoins = Singleton<UserData>.instance.getSpentCoins();
        // The local total counts both coins held and coins spent since the last sync.
        int usercoins = Singleton<UserData>.instance.getCoins() + Singleton<UserData>.instance.getSpentCoins();
        // The bonus counts as received when its preference key exists, whatever its value.
        bool isCristmasBonusReceived = Singleton<BookStorePrefs>.instance.HasKey("isCristmasBonusReceived");
        
        int parsedCoins = 0;
        bool parsedIsCristmasBonusReceived = false;

        List<string> mergedBookList = null;

        // Product IDs of all owned books.
        List<string> booklist = new List<string>();

        
        foreach (BookDescr bookDescr in currentBooks)
        {
            if (bookDescr.isFree)
            {

                booklist.Add(bookDescr.productId);

                
            }
        }

        // No object yet: a new one is filled with local values only, and local state is not
        // changed.
        if (count == 0)
        {
            booksOfBookstore["user"] = user;
            booksOfBookstore["coins"] = usercoins;
            booksOfBookstore["bookList"] = booklist;
            booksOfBookstore["isCristmasBonusReceived"] = isCristmasBonusReceived;
        }
        else
        {
            parsedCoins = booksOfBookstore.Get<int>("coins");
            
            mergedBookList = new List<string>();

            var parsedBookList = booksOfBookstore.Get<List<object>>("bookList");
            parsedIsCristmasBonusReceived = booksOfBookstore.Get<bool>("isCristmasBonusReceived");
                        
            // Each side's total becomes coins plus spent coins plus the cost of the books it owns;
            // only books in the catalogue add their cost.
            for (int i = 0; i < currentBooks.Count; i++)
            {
                for (int j = 0; j < booklist.Count; j++)
                {
                    if (booklist[j].ToString() == currentBooks[i].productId)
                    {
                        usercoins += currentBooks[i].coinsCost;
                    }
                }

                for (int j = 0; j < parsedBookList.Count; j++)
                {
                    if (parsedBookList[j].ToString() == currentBooks[i].productId)
                    {
                        parsedCoins += currentBooks[i].coinsCost;
                    }
                }
            }

            // Keeps the larger total. Example with A costing 10 and B costing 20: local coins 5, 0
            // spent, owning A gives 15; remote coins 30 owning B gives 50; the union {B, A} then
            // takes away 30, leaving 20 coins and both books.
            parsedCoins = Math.Max(usercoins, parsedCoins);

            // The merged list starts from the remote list, and local IDs are added only if
            // missing, so there are no duplicates from the local side.
            foreach (var bookId in parsedBookList)
            {
                mergedBookList.Add(bookId.ToString());
            }

            foreach (string bookId in booklist)
            {
                if (!mergedBookList.Contains(bookId))
                {
                    mergedBookList.Add(bookId);
                }
            }

            // Each catalogue book in the merged list is paid out of the total once.
            for (int i = 0; i < currentBooks.Count; i++)
            {
                for (int j = 0; j < mergedBookList.Count; j++)
                {
                    if (mergedBookList[j] == currentBooks[i].productId)
                    {
                        parsedCoins -= currentBooks[i].coinsCost;
                        break;
                    }
                }
            }

            // Spent coins are taken out here, which is why UpdateAfterSyncWithParse resets the
            // spent counter.
            parsedCoins -= userSpentCoins;

            // Once the bonus is received on either side, it stays received.
            parsedIsCristmasBonusReceived = isCristmasBonusReceived || parsedIsCristmasBonusReceived;

            booksOfBookstore["coins"] = parsedCoins;
            booksOfBookstore["bookList"] = mergedBookList;
            booksOfBookstore["isCristmasBonusReceived"] = parsedIsCristmasBonusReceived;

			// Local state is updated before the remote save finishes; a failed save is not
			// checked.
			UpdateAfterSyncWithParse (parsedCoins, mergedBookList, parsedIsCristmasBonusReceived);
        }


        // Waits for the save whatever its outcome, then marks the sync finished.
        bool isSaveComplete = false;
        booksOfBookstore.SaveAsync().ContinueWith(n => { isSaveComplete = true; });
        while (!isSaveComplete) {
            yield return null;
        }
		isSyncComplete = true;
        Singleton<iOSBinding>.instance.Log("SyncWithParse end");
    }

	/// <summary>
	/// Applies a merge result: marks listed books as owned, stores the bonus flag and replaces the
	/// coin balance.
	/// </summary>
	void UpdateAfterSyncWithParse(int coins, List<string> books, bool isCristmasBonusReceived) {
		// A null list leaves coins and books unchanged.
		if (books == null) {
			return;
		}

		bool shelfToUpgrade = false;

		// Books only move from unowned to owned; shelfToUpgrade records whether any changed.
		for (int i = 0; i < books.Count; i++) {
			for (int j = 0; j < currentBooks.Count; j++) {
				if (currentBooks[j].productId == books[i]) {
					if (currentBooks[j].isFree == false) {
						shelfToUpgrade = true;
						currentBooks[j].isFree = true;
					}
					break;
				}
			}
		}

		if (isCristmasBonusReceived) {
			Singleton<BookStorePrefs>.instance.SetInt("isCristmasBonusReceived", 1);
			Singleton<BookStorePrefs>.instance.Save();
		}

		Singleton<UserData>.instance.setCoins(coins);
		// The spent counter is cleared because the merged balance already accounts for it.
		Singleton<UserData>.instance.resetSpentCoins();
		
		// Notifies listeners and recomputes totals; the file is written only when ownership
		// changed.
		UpdateBooks(currentBooks, true);

		if (shelfToUpgrade) {
			SaveBooks(currentBooks, true);
		}
	}




    /// <summary>
    /// Runs only on iOS and only once: it merges ownership from a plain XML catalogue under the
    /// persistent data path into currentBooks.
    /// </summary>
    private void SyncWithOldBookDescr()
    {
        if (Application.platform != RuntimePlatform.IPhonePlayer)
            return;

        if (Singleton<BookStorePrefs>.instance.HasKey("SyncWithOldBookDescr"))
            return;
        string bookXmlFile = Path.Combine(Application.persistentDataPath, fileName);

        // If there is no old file, the method returns without setting the flag, so it checks again
        // on the next launch.
        if (File.Exists(bookXmlFile) == false)
            return;

        StreamReader reader = new StreamReader(bookXmlFile); 
        string text = reader.ReadToEnd();
        reader.Close();

        XmlDocument doc = new XmlDocument();
        doc.LoadXml(text);
        
        // The old file is read unencrypted and only the default platform's books are used.
        List<BookDescr> booksFromOldXML = getBooksDescrFromXml(doc, PlatformsManager.sharedObject().GetDefaultPlatform().id);

        foreach (BookDescr item in booksFromOldXML)
        {
            foreach (BookDescr book in currentBooks)
            {
                if (book.productId == item.productId)
                {
                    // OR merge: the old file can mark a book owned but never unmark it.
                    book.isFree |= item.isFree;
                    break;
                }
            }
        }

        // The "ru" directory under the persistent data path is deleted recursively once the merge
        // is done.
        string pathToDelete = Path.Combine(Application.persistentDataPath, "ru");
        if (Directory.Exists(pathToDelete))
        {
            Directory.Delete(pathToDelete, true);
        }

        Singleton<BookStorePrefs>.instance.SetString("SyncWithOldBookDescr", "synchronized");
        Singleton<BookStorePrefs>.instance.Save();
    }

    private List<BookDescr> getBooksDescrFromXml(XmlDocument xmlDoc, string currentPlatformID )
    {
        List<BookDescr> books= new List<BookDescr>();

        // Reads the first <books> element; only its children named after the platform ID are used,
        // and each of their child elements becomes one book.
        var root = xmlDoc.GetElementsByTagName("books").Item(0);

        var nodes = root.ChildNodes;
        foreach (XmlNode item in nodes)
        {
            if (item.Name == currentPlatformID)
            {
                var platBooks = item.ChildNodes;

                foreach (XmlNode platBookItem in platBooks)
                {
                    BookDescr newBook = new BookDescr();
                    var bookField = platBookItem.ChildNodes;

                    // Unknown field elements are ignored, and a missing field keeps the BookDescr
                    // default.
                    foreach (XmlNode bookFieldItem in bookField)
                    {
                        
                        if (bookFieldItem.Name == "name")
                        {
                            newBook.name = bookFieldItem.InnerText;
                        }
                        else if (bookFieldItem.Name == "index")
                        {
                            newBook.index = Convert.ToInt32(bookFieldItem.InnerText);
                        }
                        else if (bookFieldItem.Name == "sceneName")
                        {
                            newBook.sceneName = bookFieldItem.InnerText;
                        }
                        else if (bookFieldItem.Name == "xmlName")
                        {
                            newBook.xmlName = bookFieldItem.InnerText;
                        }
                        else if (bookFieldItem.Name == "productId")
                        {
                            newBook.productId = bookFieldItem.InnerText;
                        }
                        else if (bookFieldItem.Name == "iconPath")
                        {
                            newBook.iconPath = bookFieldItem.InnerText;
                        }
                        else if (bookFieldItem.Name == "hoverIconPath")
                        {
                            newBook.hoverIconPath = bookFieldItem.InnerText;
                        }
                        else if (bookFieldItem.Name == "bookOnShelfNormal")
                        {
                            newBook.bookOnShelfNormal = bookFieldItem.InnerText;
                        }
                        else if (bookFieldItem.Name == "bookOnShelfHover")
                        {
                            newBook.bookOnShelfHover = bookFieldItem.InnerText;
                        }
                        else if (bookFieldItem.Name == "titleImage")
                        {
                            newBook.titleImage = bookFieldItem.InnerText;
                        }
                        else if (bookFieldItem.Name == "menuType")
                        {
                            newBook.menuType = (BookDescr.MenuType)Enum.Parse(typeof(BookDescr.MenuType), bookFieldItem.InnerText);
                        }
                        else if (bookFieldItem.Name == "coverFaceImage")
                        {
                            newBook.coverFaceImage = bookFieldItem.InnerText;
                        }
                        else if (bookFieldItem.Name == "coverLeftSideImage")
                        {
                            newBook.coverLeftSideImage = bookFieldItem.InnerText;
                        }
                        else if (bookFieldItem.Name == "standAloneUrl")
                        {
                            newBook.standAloneUrl = bookFieldItem.InnerText;
                        }
                        else if (bookFieldItem.Name == "buyBookBannerPath")
                        {
                            newBook.buyBookBannerPath = bookFieldItem.InnerText;
                        }
                        else if (bookFieldItem.Name == "starDustBannerPath")
                        {
                            newBook.starDustBannerPath = bookFieldItem.InnerText;
                        }
                        else if (bookFieldItem.Name == "strokeColor")
                        {
                            newBook.strokeColor = StrokeColor.ParseFromString(bookFieldItem.InnerText);
                        }
                        else if (bookFieldItem.Name == "coinsCost")
                        {
                            newBook.coinsCost = Convert.ToInt32(bookFieldItem.InnerText);
                        }
                        else if (bookFieldItem.Name == "usdCost")
                        {
                            newBook.usdCost = float.Parse(bookFieldItem.InnerText);
                        }
                        else if (bookFieldItem.Name == "isFree")
                        {
                            // Every flag is true only for the exact text "True"; any other text
                            // gives false.
                            newBook.isFree = bookFieldItem.InnerText == "True";
                        }
                        else if (bookFieldItem.Name == "isPreOpen")
                        {
                            newBook.isPreOpen = bookFieldItem.InnerText == "True";
                        }
                        else if (bookFieldItem.Name == "isDownloaded")
                        {
                            newBook.isDownloaded = bookFieldItem.InnerText == "True";
                        }
                        else if (bookFieldItem.Name == "isComingSoon")
                        {
                            newBook.isComingSoon = bookFieldItem.InnerText == "True";
                        }
                        else if (bookFieldItem.Name == "isStandAlone")
                        {
                            newBook.isStandAlone = bookFieldItem.InnerText == "True";
                        }
                        else if (bookFieldItem.Name == "isWeeklyOpen")
                        {
                            newBook.isWeeklyOpen = bookFieldItem.InnerText == "True";
                        }
                        else if (bookFieldItem.Name == "enable")
                        {
                            newBook.enable = bookFieldItem.InnerText == "True";
                        }
                    }
                    // Every child element of the platform node is added, even one without a name;
                    // SaveBooks later drops books whose name is empty.
                    books.Add(newBook);
                }
            }
        }

        return books;
    }

    /// <summary>
    /// Orders books by ascending index. List.Sort is not stable, so books with equal index may swap
    /// places.
    /// </summary>
    private static int CompareBookDescr(BookDescr A, BookDescr B)
    {
        if (A.index == B.index)
        {
            return 0;
        }
        else if (A.index > B.index)
        {
            return 1;
        }
        else if (A.index < B.index)
        {
            return -1;
        }

        return 0;
    }

    void OnApplicationQuit()
    {
        // Saves the catalogue encrypted on quit, so in-memory changes such as prices from SetPrice
        // are written to disk.
        float saveTime = Time.time;
        Debug.Log("Save books start");
        SaveBooks(currentBooks, true);
        Debug.Log("Save books end time spend: " + (Time.time - saveTime));
    }

}
