/*
 * Alert that invites the user to register, shows the bonus amount and sends them to a registration
 * page in the browser. OnOpen is attached to onOpen only while the component is enabled and fills
 * the labels, taking the bonus from ParseConstants with "500" as the fallback. On Android,
 * OnRegClick shows a native dialog with two buttons, and the answer comes back through
 * alertButtonClicked; on other platforms it opens the page directly. The page address is built
 * from the current language, the promo constant and the url scheme constant.
 */
using UnityEngine;

public class AlertRegistrationInform : AlertBase {
	
	public UILabel title;
	public UILabel subtitle;
	public UILabel text;
	public UILabel regButtonText;
	public UILabel regButtonPrice;
	
	/// <summary>
	/// OnRegClick sets this to 1, and alertButtonClicked ignores any dialog answer unless it is 1.
	/// </summary>
	private int pressedButtonIndex=0;
	/// <summary>
	/// Starts empty and is filled by OnRegClick; alertButtonClicked compares the clicked title with
	/// element 0, which is the ok title.
	/// </summary>
	private string[] buttonTitles = new string[0];
	
	/// <summary>
	/// Paired with OnDisable, so the handlers stay attached to the static Android dialog event only
	/// while this alert is enabled.
	/// </summary>
	private void OnEnable()
    {
		onOpen += OnOpen;
		EtceteraAndroidManager.alertButtonClickedEvent += alertButtonClicked;	
	}
	
	private void OnDisable()
	{
		onOpen -= OnOpen;
		EtceteraAndroidManager.alertButtonClickedEvent -= alertButtonClicked;
	}
	
	protected void OnOpen()
	{
        CoreText textManager = CoreText.sharedObject();
		string regBonus = Singleton<ParseConstants>.instance.GetString("regBonus", "500");
        title.text = textManager.getCurrentLocale("main_alert_reginform_title");
        subtitle.text = textManager.getCurrentLocale("main_alert_reginform_feature_title");
        // "@NUMBER" is replaced with the bonus, for example the fallback "500", which is also
        // shown on the button.
        text.text = textManager.getCurrentLocale("main_alert_reginform_features_text").Replace("@NUMBER",regBonus);
        regButtonText.text = textManager.getCurrentLocale("main_alert_reginform_btn_text");
        regButtonPrice.text = regBonus;
	}
	
	public void OnRegClick()
	{
		playBtnClickMusic();
		
		pressedButtonIndex = 1;
		CoreText coreTextManager = CoreText.sharedObject();
		string title = coreTextManager.getCurrentLocale("main_buycoins_message_title");
		string message = coreTextManager.getCurrentLocale("main_buycoins_message");
		buttonTitles = new string[2]{coreTextManager.getCurrentLocale("main_buycoins_ok"),coreTextManager.getCurrentLocale("main_buycoins_cancel")};
		LanguagesManager manager = LanguagesManager.sharedObject();
		string urlScheme = Singleton<ConstantsManager>.instance.GetConstant("urlScheme");
        string promo = Singleton<ConstantsManager>.instance.GetConstant("GalsarelPromoID");
        // Logs the same address that the non-Android branch below opens.
        Singleton<iOSBinding>.instance.Log("http://www.amayakids.com/"+manager.currentLanguage+"/log_in/?action=register&promo="+promo+"&scheme="+urlScheme);

        if(Application.platform == RuntimePlatform.Android)
		{
			EtceteraAndroid.showAlert(title, message, buttonTitles[0], buttonTitles[1]);
        }
        else
        {
            Application.OpenURL("http://www.amayakids.com/" + manager.currentLanguage + "/log_in/?action=register&promo=" + promo + "&scheme=" + urlScheme);
        }
	}
	
	/// <summary>
	/// The Android dialog reports the button by its title text, so ok and cancel are told apart by
	/// comparing with buttonTitles[0]. On ok, this opens the page, logs "registration" to three
	/// analytics targets and quits the application; any other title only logs the cancellation.
	/// </summary>
	protected void alertButtonClicked(string text)
	{
        if (pressedButtonIndex == 1)
        {
            if (text.Equals(buttonTitles[0]))
            {
                LanguagesManager manager = LanguagesManager.sharedObject();
                string urlScheme = Singleton<ConstantsManager>.instance.GetConstant("urlScheme");
                string promo = Singleton<ConstantsManager>.instance.GetConstant("GalsarelPromoID");
                Application.OpenURL("http://www.amayakids.com/" + manager.currentLanguage + "/log_in/?action=register&promo=" + promo + "&scheme=" + urlScheme);
                Singleton<Analytics>.instance.LogEvent("registration", AnalyticsType.LOCALYTICS | AnalyticsType.APPSFLYER | AnalyticsType.GA, false);
                Application.Quit();
            }
            else
            {
                Singleton<iOSBinding>.instance.Log("Go to site to the register canceled");
            }
        }
	}
}
