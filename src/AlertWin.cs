/*
 * Shows the win alert once a star-dust run is finished and applies its reward. On open it picks
 * one of two presentations from the static Rotate flags: the all-hard case shows the coin panel,
 * credits the coins and logs analytics, while the all-normal case shows the switcher instead. Both
 * cases then fill the localized title and subtitle. On close it sets Rotate.allPassed and
 * re-activates the level scroller and its dots.
 */
using System;
using UnityEngine;

public class AlertWin : AlertBase
{
    public GKText title;
    public GKText subtitle;
    public GKText coinsText;
    public GameObject switcher;
    public GameObject _20coins;
    private string titleShortName;
    private string subtitleShortName;
    public GameObject levelSc;

    private void OnEnable ()
    {
        onOpen += OnOpen;
    }

    private void OnDisable ()
    {
        onOpen -= OnOpen;
    }

    /// <summary>
    /// Runs on each open. It subscribes OnClose here, so the close handler is only attached after
    /// the alert has been opened at least once.
    /// </summary>
    private void OnOpen ()
    {
        onClose += OnClose;
        titleShortName = "title_win_alert_star_dust";
        // int.Parse throws if the constant is not an integer. The amount is read in both branches
        // because the subtitle substitution below also uses it.
        int coins = int.Parse (Singleton<ConstantsManager>.instance.GetConstant ("starAllLevelsOnHardBonus"));
        // allHard is tested first, so when both flags are set only the hard-mode reward is paid.
        if (Rotate.allHard) {
            subtitleShortName = "subtitle_win_hard_alert_star_dust";
            CustomFunctions.SetActiveRecursively (switcher, false);
            CustomFunctions.SetActiveRecursively (_20coins, true);
            coinsText.text = coins.ToString ();
            coinsText.ForceUpdateMesh ();
            Singleton<UserData>.instance.AddCoins (coins);
            Singleton<Analytics>.instance.LogEvent ("Coins", "Star Dust", coins.ToString (), AnalyticsType.HISTORY, false);
        }
        else if (Rotate.allNormal) {
            subtitleShortName = "subtitle_win_alert_star_dust";
            CustomFunctions.SetActiveRecursively (switcher, true);
            CustomFunctions.SetActiveRecursively (_20coins, false);
        }
        CoreText coreText = CoreText.sharedObject ();
        title.text = coreText.getCurrentLocale (titleShortName);
        title.ForceUpdateMesh ();
        string subtitleString = coreText.getCurrentLocale (subtitleShortName);
        // Any literal "200" in the localized subtitle is replaced by the configured amount. For
        // example, a constant of "50" turns "…200…" into "…50…".
        subtitleString = subtitleString.Replace ("200", coins.ToString ());
        subtitle.text = subtitleString;
        subtitle.ForceUpdateMesh ();
    }

    private void OnClose ()
    {
        Singleton<iOSBinding>.instance.Log ("Close");
        Rotate.allPassed = true;
        CustomFunctions.SetActiveRecursively (levelSc, true);
        CustomFunctions.SetActiveRecursively (LevelScroller.dotsContainer, true);
    }
}
