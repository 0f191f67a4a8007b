/*
 * Shows the free-coins tasks, one grid cell per descriptor configured in the inspector, and reacts
 * to taps on them. The first UpdateJobList creates the cells. Later calls, on every enable or
 * Init, re-evaluate each descriptor's visibility and reward and refresh the existing cells. On
 * Android, registration goes through a native two-button alert whose answer arrives in
 * alertButtonClicked, tracked by pressedButtonIndex; on other platforms the registration page
 * opens directly. The app-install task reads AppListManager.CurrentApp, records it in
 * AppsInstallsStorage, opens its link and quits.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Parse;

public class FreeCoinsTab : MonoBehaviour
{
    public AlertKiosk alertKiosk;
    public GameObject itemPrefab;
    public UIGrid grid;

    [SerializeField]
    public AlertFreeCoinsItemDescr[] items;

    /// <summary>
    /// Cell controllers in descriptor order; the list is empty until the first UpdateJobList.
    /// </summary>
    private List<AlertFreeCoinsItem> itemList = new List<AlertFreeCoinsItem>();
    private string[] buttonTitles;
    /// <summary>
    /// Set to 1 by the registration tap so the shared Android alert callback knows which dialog
    /// answered.
    /// </summary>
    private int pressedButtonIndex;

    void OnEnable()
    {
        // The handler is subscribed only while the tab is enabled, so alert answers that arrive
        // after the tab is hidden are ignored.
        EtceteraAndroidManager.alertButtonClickedEvent += alertButtonClicked;

        UpdateJobList();
    }

    void OnDisable()
    {
        EtceteraAndroidManager.alertButtonClickedEvent -= alertButtonClicked;
    }

    public void Init()
    {
        UpdateJobList();
    }

    private void UpdateJobList()
    {
        // Existing cells are reused, and each is updated from the descriptor it already holds.
        if (itemList.Count > 0)
        {
            foreach (AlertFreeCoinsItem item in itemList)
            {
                UpdateDescrItem(item.currentDescr, item);
                item.Refresh();
            }

            grid.repositionNow = true;
            grid.Reposition();
        }
        else
        {
            foreach (AlertFreeCoinsItemDescr item in items)
            {
                GameObject jobIco = NGUITools.AddChild(grid.gameObject, itemPrefab);
                AlertFreeCoinsItem itemCtrl = jobIco.GetComponent<AlertFreeCoinsItem>();

                grid.AddChild(jobIco.transform);
                jobIco.transform.localScale = Vector3.one;
                jobIco.transform.localPosition = Vector3.zero;

                UpdateDescrItem(item, itemCtrl);
                itemCtrl.Refresh();

                itemList.Add(itemCtrl);
            }

            grid.repositionNow = true;
            grid.Reposition();
        }
    }

    private void UpdateDescrItem(AlertFreeCoinsItemDescr item, AlertFreeCoinsItem itemClone)
    {
        // Each job sets the descriptor's SHOW or HIDE state and its reward text, then rebinds the
        // cell with its tap handler. A descriptor with any other job value leaves its cell
        // untouched.
        switch (item.job)
        {
            case FreeCoinJob.REGISTRATION:
                // A positive userID means the user is registered, so the registration task is
                // hidden.
                if (Singleton<UserData>.instance.userID > 0)
                {
                    item.state = JobState.HIDE;
                }
                else
                {
                    item.state = JobState.SHOW;
                }

                item.Refresh("500");
                itemClone.Init(item, OnRegistrationClick);
                break;

            case FreeCoinJob.INVITE_FRIENDS:
                item.state = JobState.SHOW;

                item.Refresh("500");
                itemClone.Init(item, OnInviteFriendsClick);
                break;

            case FreeCoinJob.VKGROUP_JOIN:
                // The task stays visible until a "vkgroupjoined" prefs key exists.
                if (Singleton<BookStorePrefs>.instance.HasKey("vkgroupjoined") == false)
                {
                    item.state = JobState.SHOW;
                }
                else
                {
                    item.state = JobState.HIDE;
                }

                item.Refresh("500");
                itemClone.Init(item, OnJoinToVKGoupClick);
                break;

            case FreeCoinJob.APP_INSTALL:
                // The name and reward come from the current ad app's app_name and install_bonus.
                // With no current app the cell is hidden and its reward text is not refreshed.
                if (Singleton<AppListManager>.instance.CurrentApp == null)
                {
                    item.state = JobState.HIDE;
                }
                else
                {
                    item.state = JobState.SHOW;
                    item.appName = Singleton<AppListManager>.instance.CurrentApp.app_name;
                    item.cost = Singleton<AppListManager>.instance.CurrentApp.install_bonus.ToString();
                    item.Refresh(Singleton<AppListManager>.instance.CurrentApp.install_bonus.ToString());
                }

                itemClone.Init(item, OnAppInstallClick);
                break;
        }
    }

    private void OnRegistrationClick()
    {
        pressedButtonIndex = 1;
        CoreText ct = CoreText.sharedObject();
        string showTitle = ct.getCurrentLocale("main_buycoins_message_title");
        string showText = ct.getCurrentLocale("main_buycoins_message");
        buttonTitles = new string[] { ct.getCurrentLocale("main_buycoins_ok"), ct.getCurrentLocale("main_buycoins_cancel") };
        LanguagesManager lm = LanguagesManager.sharedObject();

        // The registration URL carries the current language, the promo constant and the app's URL
        // scheme.
        string scheme = Singleton<ConstantsManager>.instance.GetConstant("urlScheme");
        string galsarelID = Singleton<ConstantsManager>.instance.GetConstant("GalsarelPromoID");
        Singleton<iOSBinding>.instance.Log("http://www.storyapp.example/" + lm.currentLanguage + "/log_in/?action=register&promo=" + galsarelID + "&scheme=" + scheme);
        // On Android the user is asked to confirm first, and the URL is then opened from
        // alertButtonClicked.
        if (Application.platform == RuntimePlatform.Android)
        {
            EtceteraAndroid.showAlert(showTitle, showText, buttonTitles[0], buttonTitles[1]);
        }
        else
        {
            Application.OpenURL("http://www.storyapp.example/" + lm.currentLanguage + "/log_in/?action=register&promo=" + galsarelID + "&scheme=" + scheme);
        }
    }

    private void OnInviteFriendsClick()
    {
        if (Singleton<iOSBinding>.instance.hasInternetConnection())
        {
            alertKiosk.CloseInviteFriends();
        }
        else
        {
            alertKiosk.CloseNoConnection();
        }
    }

    private void OnAppInstallClick()
    {
        // The app is stored in AppsInstallsStorage and prefs are saved before the app quits, so
        // both survive the exit.
        AppDescr app = Singleton<AppListManager>.instance.CurrentApp;

        if (app != null)
        {
            Singleton<AppsInstallsStorage>.instance.AddToAppList(app);
            Singleton<BookStorePrefs>.instance.Save();
        }

        Application.OpenURL(Singleton<AppListManager>.instance.CurrentApp.app_url);
        Application.Quit();
    }

    private void OnJoinToVKGoupClick()
    {
        if (Singleton<iOSBinding>.instance.hasInternetConnection())
        {
            alertKiosk.CloseVkGroupBonus();
        }
        else
        {
            alertKiosk.CloseNoConnection();
        }
    }

    protected void alertButtonClicked(string text)
    {
        if (pressedButtonIndex == 1)
        {
            // The tapped button is identified by comparing its text with the first title, the
            // localized OK label.
            if (text.Equals(buttonTitles[0]))
            {
                LanguagesManager lm = LanguagesManager.sharedObject();
                string scheme = Singleton<ConstantsManager>.instance.GetConstant("urlScheme");
                string galsarelID = Singleton<ConstantsManager>.instance.GetConstant("GalsarelPromoID");
                Application.OpenURL("http://www.storyapp.example/" + lm.currentLanguage + "/log_in/?action=register&promo=" + galsarelID + "&scheme=" + scheme);
                Singleton<Analytics>.instance.LogEvent("registration",
                    AnalyticsType.LOCALYTICS | AnalyticsType.APPSFLYER | AnalyticsType.GA);
                // The app quits after opening the page and logging the registration event.
                Application.Quit();
            }
            else
            {
                Singleton<iOSBinding>.instance.Log("Go to site to the register canceled");
            }
        }
    }
}
