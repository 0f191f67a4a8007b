/*
 * Builds the open-books tab, where store books can be bought for coins one at a time or all
 * together. The first Init creates one cell per enabled book that is not pre-opened, split over
 * two grid rows, and adds an open-all button when at least two books are paid; later Init calls
 * only run Refresh. Refresh recalculates the total price of unpaid books, drops the open-all
 * button once fewer than two remain, and re-sorts the cells. OnBuyClick and OpenAll check the coin
 * balance, then either ask for confirmation through alertOpenBookDecision or show the shortfall
 * through alertInform.
 */
using UnityEngine;
using System.Collections.Generic;

public class OpenBooksContentTab : MonoBehaviour
{
    #region external objects
    public AlertKiosk alertKiosk;
    public GameObject itemPrefab;
    public UIGrid upline;
    public UIGrid bottomline;

    public GameObject buyAllPrefab;

    public AlertSmallInform alertInform;
    public AlertOpenBookDecision alertOpenBookDecision;
    #endregion

    #region others
    /// <summary>
    /// Books shown in the tab; null until the first Init.
    /// </summary>
    private List<BookDescr> bookDescrs;
    private List<OpenBooksItem> items = new List<OpenBooksItem>();

    private OpenAllButton openAll;

    private UIButton buyAll;

    private bool isInitialised;

    /// <summary>
    /// Sum of coinsCost over books that are still not free, recomputed by RecalculateTotalCost
    /// before each use.
    /// </summary>
    private int totalCoinsCost;

    /// <summary>
    /// Cells past this count go to the bottom row.
    /// </summary>
    private int maxBooksInPackage = 4;
    #endregion

    public bool isEmpty
    {
        get
        {
            // Valid only after Init has created the list.
            return bookDescrs.Count == 0;
        }
    }

    private void Refresh()
    {
        // recalculate total cost
        RecalculateTotalCost();
        int paidBooksQty = 0;

        foreach (OpenBooksItem item in items)
        {
            if (!item.m_Book.isFree) paidBooksQty++;
            item.Refresh();
        }

        // The open-all button is destroyed once fewer than two paid books remain. The buyAll null
        // check keeps this from running twice.
        if (paidBooksQty < 2 && buyAll != null)
        {
            Destroy(buyAll.gameObject);
            buyAll = null;
            openAll = null;

            bottomline.repositionNow = true;
            bottomline.Reposition();
        }

        Sort();

        if (openAll != null)
        {
            openAll.Refresh(totalCoinsCost);
        }

        alertKiosk.UpdateView();
    }

    public void Init()
    {
        // After the first call the cells are kept and only refreshed, so books enabled later are
        // not added.
        if (isInitialised)
        {
            Refresh();
            return;
        }

        bookDescrs = new List<BookDescr>();

        isInitialised = true;

        List<BookDescr> books = Singleton<BooksManager>.instance.GetEnabledBooks(false);
        int paidBooksQty = 0;
        foreach (BookDescr book in books)
        {
            if (!book.isPreOpen) // do not include preopen books to alert
            {
                // The paid count taken here decides whether the open-all button is created.
                if (!book.isFree) paidBooksQty++;
                bookDescrs.Add(book);
            }
        }

        for (int i = 0; i < bookDescrs.Count; i++)
        {
            GameObject gameobject;
            // Creation order fills the top row first; Sort later moves cells between rows
            // according to whether each book is paid.
            if (i < maxBooksInPackage)
            {
                gameobject = NGUITools.AddChild(upline.gameObject, itemPrefab);
            }
            else
            {
                gameobject = NGUITools.AddChild(bottomline.gameObject, itemPrefab);
            }
            OpenBooksItem ctrl = gameobject.GetComponent<OpenBooksItem>();
            gameobject.transform.localScale = Vector3.one;
            gameobject.transform.localPosition = Vector3.zero;
            ctrl.Init(bookDescrs[i], OnBuyClick);

            items.Add(ctrl);
        }

        if (paidBooksQty >= 2)
        {
            buyAll = NGUITools.AddChild(bottomline.gameObject, buyAllPrefab).GetComponent<UIButton>();
            openAll = buyAll.gameObject.GetComponent<OpenAllButton>();

            buyAll.onClick.Add(new EventDelegate(() =>
            {
                OpenAll();
            }));
        }

        Sort();

        RecalculateTotalCost();
        Refresh();
    }

    /// <summary>
    /// Orders the cells paid first, then free, keeping their relative order within each group. The
    /// first four go to the top row and the rest to the bottom, with the open-all button added
    /// last. Example: 3 paid and 3 free books put the 3 paid plus 1 free on top and 2 free below,
    /// followed by the button.
    /// </summary>
    private void Sort()
    {
        List<OpenBooksItem> bookListRecalced = new List<OpenBooksItem>();
        List<OpenBooksItem> freeBooksList = new List<OpenBooksItem>();
        List<OpenBooksItem> paidBooksList = new List<OpenBooksItem>();

        foreach (OpenBooksItem item in items)
        {
            if (item.m_Book.isFree)
            {
                freeBooksList.Add(item);
            }
            else
            {
                paidBooksList.Add(item);
            }
        }

        foreach (OpenBooksItem item in paidBooksList)
        {
            bookListRecalced.Add(item);
        }

        foreach (OpenBooksItem item in freeBooksList)
        {
            bookListRecalced.Add(item);
        }

        for (int i = 0; i < bookListRecalced.Count; i++)
        {
            if (i < maxBooksInPackage)
            {
                upline.AddChild(bookListRecalced[i].transform);
            }
            else
            {
                bottomline.AddChild(bookListRecalced[i].transform);
            }
        }

        if (openAll != null)
        {
            bottomline.AddChild(openAll.transform);
        }

        bottomline.repositionNow = true;
        bottomline.Reposition();

        upline.repositionNow = true;
        upline.Reposition();
    }

    public void OpenAll()
    {
        // Fetched before the loop and compared by productId to find out whether the open book is
        // among those being bought.
        BookDescr currentBook = Singleton<BooksManager>.instance.GetCurrentBook();

        RecalculateTotalCost();
        List<BookDescr> notBuyedbooks = new List<BookDescr>();
        bool closeAfterBuy = false;

        foreach (BookDescr book in bookDescrs)
        {
            if (!book.isFree)
            {
                notBuyedbooks.Add(book);
                // closeAfterBuy is set only when a book is currently open and it is one of the
                // unpaid books.
                if (Book.currentBook != null)
                {
                    if (currentBook.productId == book.productId)
                    {
                        closeAfterBuy = true;
                    }
                }
            }
        }

        // When every book is already free there is nothing to buy and no dialog appears.
        if (notBuyedbooks.Count == 0)
        {
            return;
        }

        // The check uses the full total, even when the open book will not be charged below.
        if (Singleton<UserData>.instance.getCoins() >= totalCoinsCost)
        {
            // This replaces any earlier yes handler, so only the latest purchase runs on confirm.
            alertOpenBookDecision.onYesButton = () =>
            {
                Singleton<BookStorePrefs>.instance.SetInt("ShowRegInformAlert", 1);
                Singleton<BookStorePrefs>.instance.Save();

                // In this branch the open book is left unmarked and its price is not deducted
                // here. With a total of 300 and an open book costing 100, 200 coins are taken. The
                // kiosk then closes and that book is opened through Book.currentBook.OpenBook.
                if (closeAfterBuy == true)
                {
                    List<BookDescr> openedBooks = new List<BookDescr>();
                    foreach (BookDescr book in notBuyedbooks)
                    {
                        if (currentBook.productId != book.productId)
                        {
                            book.isFree = true;
                            book.isWeeklyOpen = false;
                            openedBooks.Add(book);
                        }
                    }
                    Singleton<UserData>.instance.AddCoins(-(totalCoinsCost - currentBook.coinsCost));
                    Singleton<BooksManager>.instance.UpdateBooks(openedBooks, true);
                    Singleton<BooksManager>.instance.SaveBooks(Singleton<BooksManager>.instance.GetBooks(), true);

                    alertKiosk.Close(() =>
                    {
                        Book.currentBook.OpenBook(currentBook);

                        Refresh();
                    }
                    );

                }
                else
                {
                    foreach (BookDescr book in notBuyedbooks)
                    {
                        book.isFree = true;
                        book.isWeeklyOpen = false;
                    }

                    // Every unpaid book is marked free, the full total is deducted, and all books
                    // are saved before the tab refreshes.
                    Singleton<UserData>.instance.AddCoins(-totalCoinsCost);
                    Singleton<BooksManager>.instance.UpdateBooks(notBuyedbooks, true);
                    Singleton<BooksManager>.instance.SaveBooks(Singleton<BooksManager>.instance.GetBooks(), true);
                    Refresh();
                }
            };

            alertOpenBookDecision.Show(totalCoinsCost);
        }
        else
        {
            // The left button leads to the buy-coins tab and the right button to the free-coins
            // tab.
            alertInform.onLeftButton = () =>
            {
                alertKiosk.SwitchTab(AlertKioskTabType.BUY_COINS);
            };

            alertInform.onRightButton = () =>
            {
                alertKiosk.SwitchTab(AlertKioskTabType.FREE_COINS);
            };

            // The dialog shows the shortfall: a total of 300 with 120 coins on hand shows 180.
            int coinsNeeded = totalCoinsCost - Singleton<UserData>.instance.getCoins();
            alertInform.Show(coinsNeeded);
        }
    }

    private void RecalculateTotalCost()
    {
        totalCoinsCost = 0;

        foreach (BookDescr book in bookDescrs)
        {
            if (!book.isFree)
            {
                totalCoinsCost += book.coinsCost;
            }
        }
    }

    /// <summary>
    /// Buys one book after confirmation. If that book is the one currently open, it is reopened
    /// instead of being marked free here.
    /// </summary>
    private void OnBuyClick(BookDescr book)
    {
        BookDescr currentBook = Singleton<BooksManager>.instance.GetCurrentBook();
        bool closeAfterBuy = false;

        // Affordability is checked at the tap, but coins are deducted only after the user
        // confirms.
        if (Singleton<UserData>.instance.getCoins() >= book.coinsCost)
        {
            alertOpenBookDecision.onYesButton = () =>
            {
                Singleton<BookStorePrefs>.instance.SetInt("ShowRegInformAlert", 1);
                Singleton<BookStorePrefs>.instance.Save();

                // если книга открывается в данный момент
                if (Book.currentBook != null)
                {
                // если эта книга
                if (currentBook.productId == book.productId)
                    {
                        closeAfterBuy = true;
                    }
                    else
                    {
                        book.isFree = true;
                        book.isWeeklyOpen = false;
                    }
                }
                else
                {
                    book.isFree = true;
                    book.isWeeklyOpen = false;
                }

                // When the bought book is the open one, no coins are deducted and UpdateBook is
                // not called here; the kiosk closes and the book is reopened.
                if (closeAfterBuy == true)
                {
                    alertKiosk.Close(() =>
                    {
                        Book.currentBook.OpenBook(currentBook);
                        Refresh();
                    }
                    );
                }
                else
                {
                    // The book is saved through BooksManager, then its price is deducted and the
                    // tab refreshed, which may remove the open-all button.
                    Singleton<BooksManager>.instance.UpdateBook(book, true, true);
                    Singleton<UserData>.instance.AddCoins(-book.coinsCost);
                    Refresh();
                }
            };

            alertOpenBookDecision.Show(book.coinsCost);
        }
        else
        {
            alertInform.onLeftButton = () =>
            {
                alertKiosk.SwitchTab(AlertKioskTabType.BUY_COINS);
            };

            alertInform.onRightButton = () =>
            {
                alertKiosk.SwitchTab(AlertKioskTabType.FREE_COINS);
            };

            // This is the shortfall for this one book: a cost of 50 with 20 coins on hand gives
            // 30.
            int coinsNeeded = book.coinsCost - Singleton<UserData>.instance.getCoins();
            alertInform.Show(coinsNeeded);
        }
    }
}
