using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.IO;
using UnityEngine;
using Parse;


public class BookstoreVariables
{
    public int openChaptersCount;
    public int oneTimeReadCoins;

    public BookstoreVariables(int chapters, int readCoins)
    {
        this.openChaptersCount = chapters;
        this.oneTimeReadCoins = readCoins;
    }

	public override String ToString()
	{
        string a = this.openChaptersCount.ToString() + ";";
        string b = this.oneTimeReadCoins.ToString() + ";";
		return a+b;
	}

    public BookstoreVariables ParseFromString(String str)
    {
        string[] pars = str.Split(new Char[] { ';' });

        return new BookstoreVariables(0, 0) { openChaptersCount = int.Parse(pars[0]), oneTimeReadCoins = int.Parse(pars[1]) };

    }
} 

public class ABTestPushParser : Singleton<ABTestPushParser> {

    private BookstoreVariables[] vars = {new BookstoreVariables(1, 150), new BookstoreVariables(2, 200), new BookstoreVariables(3, 300)};
    private BookstoreVariables currentBookStoreVars;
    private string projectName = "VaryingPreOpenBooks";
    private int bookstoreType;
    private UserGroupType groupType = UserGroupType.UNKNOWN;
    private DateTime openBooksEndDate;
    private bool isOneTimeReading = false;
    private string weeklyOpenBooks = string.Empty;
    private List<BookDescr> openbooks = new List<BookDescr>();
    private string oneTimeReadingBook = string.Empty;
    private bool isQueryComplete = true;
    private bool isParseWeeklyBooksComplete = true;

    public int GetOpenBooksAvailableDays()
    {
        DateTime endDate = DateTime.Parse(Singleton<BookStorePrefs>.instance.GetString("WEEKLY_BOOKS_END_DATE", DateTime.Now.ToString()));
        return (endDate - DateTime.Now).Days+1;
    }

    public int OpenChaptersCount
    {
        get { return currentBookStoreVars.openChaptersCount; }
    }

    public int OneTimeReadCoins
    {
        get { return currentBookStoreVars.oneTimeReadCoins; }
    }

    public bool IsOneTimeReading
    {
        get { return isOneTimeReading; }
        set { isOneTimeReading = value; }
    }

    public string OneTimeReadingBook
    {
        get { return oneTimeReadingBook; }
        set { oneTimeReadingBook = value; }
    }

    public List<BookDescr> GetOpenBooks()
    {
        string res = Singleton<BookStorePrefs>.instance.GetString("WEEKLY_BOOKS", string.Empty);
        ArrayList arr = null;
        openbooks.Clear();
        if (!string.IsNullOrEmpty(res))
        {
            arr = JSON.JsonDecode(res) as ArrayList;
        }
        else
        {
            arr = new ArrayList();
        }
        List<BookDescr> books = Singleton<BooksManager>.instance.GetBooks();
        Dictionary<string, BookDescr> book_dict = new Dictionary<string, BookDescr>();

        foreach (BookDescr book in books)
        {
            if (book.enable)
            {
                book_dict.Add(book.productId, book);
            }
        }
        
        foreach (string ID in arr)
        {
            openbooks.Add(book_dict[ID]);
        }
        return openbooks;
    }

    private void SetWeeklyOpenBooksOn(string booksJson)
    {
        Debug.Log("SetWeeklyOpenBooksOn start");
        ArrayList arr = null;
        ArrayList _res = new ArrayList();
        if (!string.IsNullOrEmpty(booksJson))
        {
            arr = JSON.JsonDecode(booksJson) as ArrayList;
        }
        else
        {
            arr = new ArrayList();
        }
        List<BookDescr> books = Singleton<BooksManager>.instance.GetBooks();
        Dictionary<string, BookDescr> book_dict = new Dictionary<string, BookDescr>();
        List<BookDescr> not_free_books = new List<BookDescr>();
        List<BookDescr> weekly_books = new List<BookDescr>();
        foreach (BookDescr book in books)
        {
            if (book.enable)
            {
                book.isWeeklyOpen = false;
                book_dict.Add(book.productId, book);
                if(book.isFree == false) not_free_books.Add(book);
            }
        }
        if (arr.Count > 0)
        {
            if (not_free_books.Count == 0)
            {
                Singleton<BookStorePrefs>.instance.SetInt("isAlretShowed", 1);
            }
            else if (not_free_books.Count == 1)
            {
                foreach (BookDescr book in not_free_books)
                {
                    book.isWeeklyOpen = true;
                    _res.Add(book.productId);
                }
                Singleton<BookStorePrefs>.instance.SetInt("isAlretShowed", 0);
            }
            else if (not_free_books.Count >= arr.Count)
            {
                foreach (string ID in arr)
                {
                    if (book_dict.ContainsKey(ID) && book_dict[ID].isFree == false)
                    {
                        weekly_books.Add(book_dict[ID]);
                    }
                }
                if (weekly_books.Count < arr.Count)
                {
                    foreach (BookDescr book in not_free_books)
                    {
                        if (!weekly_books.Contains(book))
                        {
                            weekly_books.Add(book);
                            if (weekly_books.Count == arr.Count) break;
                        }
                    }
                }
                foreach (BookDescr book in weekly_books)
                {
                    book.isWeeklyOpen = true;
                    _res.Add(book.productId);
                }
                Singleton<BookStorePrefs>.instance.SetInt("isAlretShowed", 0);
            }
        }
        else
        {
            Singleton<BookStorePrefs>.instance.SetInt("isAlretShowed", 1);
        }

        string _res2 = JSON.JsonEncode(_res);

        Singleton<BookStorePrefs>.instance.SetString("WEEKLY_BOOKS", _res2);
        Singleton<BookStorePrefs>.instance.Save();
        Singleton<BooksManager>.instance.SaveBooks(books, true);
        Singleton<BooksManager>.instance.UpdateNotify();
        Debug.Log("SetWeeklyOpenBooksOn end");
    }
    
    IEnumerator DownloadAndSaveImage(string url)
    {
        while (!Singleton<iOSBinding>.instance.hasInternetConnection())
        {
            yield return null;
        }

        string fileName = Path.GetFileName(url);
        string fileSavePath = Singleton<iOSBinding>.instance.GetCachesDirectory() + "/appIcons/";
        
        if (!Directory.Exists(fileSavePath))
        {
            Directory.CreateDirectory(fileSavePath);
        }
        WWW www = new WWW(url);
        while (!www.isDone)
        {
            yield return null;
        }
        if (string.IsNullOrEmpty(www.error))
        {
            File.WriteAllBytes(fileSavePath + fileName, www.bytes);
        }
        
        Singleton<BookStorePrefs>.instance.SetString("AppInstallInformAlert_icon_path", fileSavePath + fileName);
        Singleton<BookStorePrefs>.instance.Save();

    }

    public override void Init()
    {
        #if UNITY_ANDROID && AMAZON_VERSION
        
        string notificationJson = Singleton<ParseNotificationPlugin>.instance.GetNotificationMessage();
        if (!string.IsNullOrEmpty(notificationJson))
        {
            Hashtable notificationData = JSON.JsonDecode(notificationJson) as Hashtable;

            string package = notificationData.Get<string>("package", string.Empty);

            if (!string.IsNullOrEmpty(package) && !CustomFunctions.IsAppInstalled(package))
            {

                string message = notificationData.Get<string>("message", string.Empty);
                string title = notificationData.Get<string>("title", string.Empty);
                string icon_url = notificationData.Get<string>("icon_url", string.Empty);
                string app_url = notificationData.Get<string>("url", string.Empty);
                int coins = notificationData.Get<int>("coins", 0);

                Singleton<BookStorePrefs>.instance.SetInt("isNeedToShowAppInstallInformAlert", 0);
                Singleton<BookStorePrefs>.instance.SetString("AppInstallInformAlert_icon_url", icon_url);
                Singleton<BookStorePrefs>.instance.SetString("AppInstallInformAlert_app_url", app_url);
                Singleton<BookStorePrefs>.instance.SetInt("AppInstallInformAlert_app_coins", coins);
                Singleton<BookStorePrefs>.instance.SetString("AppInstallInformAlert_message", message);
                Singleton<BookStorePrefs>.instance.SetString("AppInstallInformAlert_title", title);
                Singleton<BookStorePrefs>.instance.SetString("AppInstallInformAlert_app_package", package);
                
                Singleton<BookStorePrefs>.instance.Save();
                StartCoroutine(DownloadAndSaveImage(icon_url));

            }
            Singleton<ParseNotificationPlugin>.instance.RemoveNotificationMessage();
        }
        else
        {
            string app_icon_url = Singleton<BookStorePrefs>.instance.GetString("AppInstallInformAlert_icon_url", string.Empty);
            string app_icon_path = Singleton<BookStorePrefs>.instance.GetString("AppInstallInformAlert_icon_path", string.Empty);
            if (string.IsNullOrEmpty(app_icon_path) && !string.IsNullOrEmpty(app_icon_url))
            {
                StartCoroutine(DownloadAndSaveImage(app_icon_url));
            }
        }
        #elif UNITY_ANDROID && GOOGLE_VERSION
        #endif

        currentBookStoreVars = (BookstoreVariables)vars.GetValue(bookstoreType);
        Debug.Log("bookstoreType " + bookstoreType);

    }

    private void InitFromConfig()
    {
        string path = Path.Combine(Singleton<iOSBinding>.instance.GetCachesDirectory(), "config.json");

        string config;
        if (File.Exists(path))
        {
            config = File.ReadAllText(path);
            Hashtable config2 = JSON.JsonDecode(config) as Hashtable;
            groupType = (UserGroupType)(int)config2["usergroup"];
            bookstoreType = (int)config2["bookstore"];
        }
        else
        {
            Hashtable config2 = new Hashtable();
            config2.Add("bookstore", bookstoreType);
            config2.Add("usergroup", (int)groupType);
            config = JSON.JsonEncode(config2);
            File.WriteAllText(path, config);
        }
    }

    private IEnumerator SubscribeToRightChannel()
    {
        while(!Singleton<iOSBinding>.instance.hasInternetConnection())
        {
            yield return null;
        }
        Debug.Log("SubscribeToRightChannel start");

        List<BookDescr> currentBooks = Singleton<BooksManager>.instance.GetBooks();
        foreach (BookDescr book in currentBooks)
        {
            if(book.enable)
            {
                if(book.isFree == true)
                {
                    Singleton<ParseNotificationPlugin>.instance.SubscribeToChannel("book_" + book.name);
                }
                else
                {
                    Singleton<ParseNotificationPlugin>.instance.UnSubscribeFromChannel("book_" + book.name);
                }
            }
            yield return null;
        }

        #if UNITY_ANDROID && AMAZON_VERSION
        string usergroup = "usergroup" + ((int)groupType).ToString();
        Singleton<ParseNotificationPlugin>.instance.SubscribeToChannel(usergroup);
        #elif UNITY_ANDROID && GOOGLE_VERSION

        #endif

        Debug.Log("SubscribeToRightChannel end");

    }

    private IEnumerator GetWeeklyBooksFromParse()
    {
        if (isParseWeeklyBooksComplete == false) yield break;
        isQueryComplete = false;
        isParseWeeklyBooksComplete = false;
        ParseQuery<ParseObject> query = ParseObject.GetQuery("OpenBooks");
        ParseObject parsedOpenBooks = null;
        List<object> books = null;
        DateTime expirationDate = DateTime.Now;
        int count = 0;
        query.CountAsync().ContinueWith(t =>
        {
            count = (t.IsFaulted || t.IsCanceled) ? 0 : t.Result;
            if (count == 0)
            {
                isQueryComplete = true;
            }
            else
            {

                query.FirstAsync().ContinueWith(m =>
                {

                try
                {
                parsedOpenBooks = m.Result;

                books = parsedOpenBooks.Get<List<object>>("books");
                expirationDate = parsedOpenBooks.Get<DateTime>("expiration_date");
                }
                catch (Exception)
                {
                    books = null;
                }

                isQueryComplete = true;

                });
            }
        });

        while (isQueryComplete == false)
        {
            yield return null;
        }

        if (books != null)
        {
            ArrayList _items = new ArrayList();

            foreach (var item in books)
            {
                _items.Add(item.ToString());
            }

	        this.weeklyOpenBooks = JSON.JsonEncode(_items);
            this.openBooksEndDate = expirationDate;
            isParseWeeklyBooksComplete = true;
        }
        else
        {
	        this.weeklyOpenBooks = string.Empty;
            this.openBooksEndDate = DateTime.Now;
            isParseWeeklyBooksComplete = true;
        }

    }

    private IEnumerator ApplyWeeklyBooks() 
    {
        if(IsWeeklyBooks()) 
        {
            yield return StartCoroutine(GetWeeklyBooksFromParse());

            if (Singleton<BookStorePrefs>.instance.HasKey("isBooksAlreadyReceived"))
            {
                DateTime weeklyBooksEndDate = DateTime.Parse(Singleton<BookStorePrefs>.instance.GetString("WEEKLY_BOOKS_END_DATE"));
                if(DateTime.Now > weeklyBooksEndDate || openBooksEndDate > weeklyBooksEndDate )
                {
                    SetWeeklyOpenBooksOn(string.Empty);
                    Singleton<BookStorePrefs>.instance.DeleteKey("isBooksAlreadyReceived");
                    Singleton<BookStorePrefs>.instance.DeleteKey("WEEKLY_BOOKS_END_DATE");
                    Singleton<BookStorePrefs>.instance.Save();
                    if(openBooksEndDate < DateTime.Now)
                    {
                        yield break;
                    }
                    SetWeeklyOpenBooksOn(weeklyOpenBooks);
                    Singleton<BookStorePrefs>.instance.SetInt("isBooksAlreadyReceived", 1);
                    Singleton<BookStorePrefs>.instance.SetString("WEEKLY_BOOKS_END_DATE", openBooksEndDate.ToString());
                    Singleton<BookStorePrefs>.instance.Save();
                }
            }
            else
            {
                if (DateTime.Now > openBooksEndDate)
                {
                }
                else
                {
                    SetWeeklyOpenBooksOn(weeklyOpenBooks);
                    Singleton<BookStorePrefs>.instance.SetInt("isBooksAlreadyReceived", 1);
                    Singleton<BookStorePrefs>.instance.SetString("WEEKLY_BOOKS_END_DATE", openBooksEndDate.ToString());
                    Singleton<BookStorePrefs>.instance.Save();
                }
            }
        }
        else
        {
            SetWeeklyOpenBooksOn(string.Empty); 
            Singleton<BookStorePrefs>.instance.DeleteKey("isBooksAlreadyReceived");
	        Singleton<BookStorePrefs>.instance.DeleteKey("WEEKLY_BOOKS_END_DATE");
            Singleton<BookStorePrefs>.instance.Save();
        }
    }

    public void OnVariablesReceieved() 
    {
    }

    public bool IsOneTimeRead()
    {
        bool readOnce = (groupType & UserGroupType.ONETIME_READ) == UserGroupType.ONETIME_READ;
        bool openChapters = (groupType & UserGroupType.OPEN_CHAPTERS) == UserGroupType.OPEN_CHAPTERS;
        bool result = false;
        if (readOnce && openChapters)
        {
            result = false;
        }
        else if (readOnce)
        {
            result = true;
        }
        else if (openChapters)
        {
            result = false;
        }
        return result;
    }

    public bool IsOpenChapters()
    {

        bool readOnce = (groupType & UserGroupType.ONETIME_READ) == UserGroupType.ONETIME_READ;
        bool openChapters = (groupType & UserGroupType.OPEN_CHAPTERS) == UserGroupType.OPEN_CHAPTERS;
        bool result = false;
        if (readOnce && openChapters)
        {
            result = false;
        }
        else if (openChapters)
        {
            result = true;
        }
        else if (readOnce)
        {
            result = false;
        }
        return result;
    }

    public bool IsWeeklyBooks()
    {
        bool weeklyOpenBooks = (groupType & UserGroupType.WEEKLY_BOOKS) == UserGroupType.WEEKLY_BOOKS;
        Debug.Log("IsWeeklyBooks = " + weeklyOpenBooks);
        return weeklyOpenBooks;
    }

    public bool IsUnknown()
    {
        bool res = (groupType & UserGroupType.UNKNOWN) == UserGroupType.UNKNOWN;
        return res;
    }
}
