/*
 * Shows a stored promotion for installing another app, built from values kept in BookStorePrefs.
 * Show loads the texts, icon, link, package and coin bonus into fields, and the two button
 * handlers close the alert and act on them. Closing clears the stored promotion. Buying first
 * passes a parental gate, then records the app with its bonus, clears the promotion, opens the
 * link and quits. onComplete runs when the alert is skipped or dismissed.
 */
using System;
using UnityEngine;

public class AlertAppInstallInform : AlertBase
{
    public UILabel title;
    public UILabel text;
    public UITexture icon;
    public UILabel buyButtonText;
    public Action onComplete;
    string app_url = string.Empty;
    string icon_path = string.Empty;
    string message = string.Empty;
    string titleStr = string.Empty;
    string app_package = string.Empty;
    int coins = 0;

    public void Show()
    {
        // Only the flag's existence matters, not its value. A missing flag or an empty icon path
        // skips the alert and calls onComplete at once.
        bool isNeedToShow       = Singleton<BookStorePrefs>.instance.HasKey("isNeedToShowAppInstallInformAlert");
        icon_path   = Singleton<BookStorePrefs>.instance.GetString("AppInstallInformAlert_icon_path", string.Empty);
        if (isNeedToShow == false || string.IsNullOrEmpty(icon_path))
        {
            if(onComplete != null)
            {
                onComplete();
            }
            return;
        }
        app_url = Singleton<BookStorePrefs>.instance.GetString("AppInstallInformAlert_app_url", string.Empty);
        message = Singleton<BookStorePrefs>.instance.GetString("AppInstallInformAlert_message", string.Empty);
        titleStr = Singleton<BookStorePrefs>.instance.GetString("AppInstallInformAlert_title", string.Empty);
        app_package = Singleton<BookStorePrefs>.instance.GetString("AppInstallInformAlert_app_package", string.Empty);
        coins       = Singleton<BookStorePrefs>.instance.GetInt("AppInstallInformAlert_app_coins", 0);
        icon.mainTexture = CustomFunctions.LoadPNG(icon_path, TextureFormat.ARGB32, 256, 256);
        this.text.text = message;
        this.title.text = titleStr;
        Open(true);
    }
    public void OnCloseClick()
    {
        Close(() =>
        {
            DestroyAppInstall();
            if(onComplete != null)
            {
                onComplete();
            }
        });
    }
    public void OnBuyTab()
    {
        Close(() =>
        {
            // Declining the gate reruns Show, which reopens the same alert because nothing was
            // deleted.
            PCManager.instance.ShowAlertParentControl(EnvironmentType.BOOKSTORE, true, () =>
            {
                AppDescr descr      = new AppDescr();
                descr.app_index     = 0;
                descr.app_name      = titleStr;
                // The stored coin bonus is recorded as install_bonus, together with the package
                // name and the link.
                descr.install_bonus = coins;
                descr.package_name  = app_package;
                descr.app_url   = app_url;
                AppsInstallsStorage.instance.AddToAppList(descr);
                // The keys are cleared before quitting, so Show skips the alert on the next
                // launch.
                DestroyAppInstall();
                Application.OpenURL(app_url);
                Application.Quit();
            }, 
            ()=>
            {
                Show();
            } );
        });
        
    }

    /// <summary>
    /// Deletes the promotion keys and saves at once; Show stays skipped until the flag is written
    /// again.
    /// </summary>
    void DestroyAppInstall()
    {
        Singleton<BookStorePrefs>.instance.DeleteKey("isNeedToShowAppInstallInformAlert");
        Singleton<BookStorePrefs>.instance.DeleteKey("AppInstallInformAlert_icon_url");
        Singleton<BookStorePrefs>.instance.DeleteKey("AppInstallInformAlert_app_url");
        Singleton<BookStorePrefs>.instance.DeleteKey("AppInstallInformAlert_app_coins");
        Singleton<BookStorePrefs>.instance.DeleteKey("AppInstallInformAlert_message");
        Singleton<BookStorePrefs>.instance.DeleteKey("AppInstallInformAlert_title");
        Singleton<BookStorePrefs>.instance.DeleteKey("AppInstallInformAlert_icon_path");
        Singleton<BookStorePrefs>.instance.Save();
    }
}
