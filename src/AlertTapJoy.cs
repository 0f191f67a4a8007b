/*
 * Yes/no offer alert. Show writes the coin amount with a localized suffix, stores the two
 * callbacks and opens the alert. Tap handlers are attached in OnEnable and removed in OnDisable
 * and OnDestroy. Each tap plays the click sound, then runs its callback if one was given.
 */
using System;
using UnityEngine;

public class AlertTapJoy : AlertBase {

    private Action YesTap;
    private Action NoTap;

    public GKText mainText;
    public GKText coinsText;
    public GKText yesText;
    public GKText noText;

	public GKObject Yes;
    public GKObject No;

    void OnEnable()
    {
        CoreText coretext = CoreText.sharedObject();

        mainText.text = coretext.getCurrentLocale("main_alerttapjoy_maintext");
        mainText.ForceUpdateMesh();

        yesText.text = coretext.getCurrentLocale("main_alerttapjoy_yestext");
        yesText.ForceUpdateMesh();

        noText.text = coretext.getCurrentLocale("main_alerttapjoy_notext");
        noText.ForceUpdateMesh();

        Yes.onTap += OnYesTap;
        No.onTap += OnNoTap;
    }

    public void Show(bool withPixel, int coins, Action onYesTap, Action onNoTap)
    {
        CoreText sharedText = CoreText.sharedObject();
        // With coins = 50, the label reads "50" followed directly by the localized suffix text.
        coinsText.text = coins + sharedText.getCurrentLocale("main_alerttapjoy_coinstext");
        coinsText.ForceUpdateMesh();

        YesTap = onYesTap;
        NoTap = onNoTap;

        Open(withPixel);
    }

    void OnDisable()
    {
        Yes.onTap      -= OnYesTap;
        No.onTap      -= OnNoTap;
    }
    void OnDestroy()
    {
        Yes.onTap -= OnYesTap;
        No.onTap -= OnNoTap;
    }
    private void OnYesTap(GKBase self, int tapCount)
    {
        playBtnClickMusic();
        if (YesTap != null)
            YesTap();
    }
    private void OnNoTap(GKBase self, int tapCount)
    {
        playBtnClickMusic();
        if (NoTap != null)
            NoTap();
    }
}
