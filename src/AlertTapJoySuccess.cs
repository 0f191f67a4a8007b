/*
 * Success alert with a coin count and one confirm button, optionally opening after a delay. Show
 * activates the object so the delay coroutine can run, then opens the alert once the delay has
 * passed. Closing it asks BooksManager to update notifications.
 */
using System;
using UnityEngine;
using System.Collections;

public class AlertTapJoySuccess : AlertBase
{


    private Action YesTap;

    public GKText mainText;
    public GKText coinsText;
    public GKText yesText;

    public GKObject Yes;

    void OnClose()
    {
        Singleton<BooksManager>.instance.UpdateNotify();
    }

    void OnEnable()
    {
        CoreText coretext = CoreText.sharedObject();

        mainText.text = coretext.getCurrentLocale("main_alerttapjoysuccess_maintext");
        mainText.ForceUpdateMesh();

        yesText.text = coretext.getCurrentLocale("main_alerttapjoysuccess_yestext");
        yesText.ForceUpdateMesh();

        Yes.onTap += OnYesTap;
        onClose += OnClose;
    }

    public void Show(bool withPixel, int coins, Action onYesTap, float delay = 0.0f)
    {
        coinsText.text = coins.ToString();
        coinsText.ForceUpdateMesh();

        YesTap = onYesTap;

        // A coroutine can only be started on an active GameObject, so activation must come before
        // StartCoroutine.
        gameObject.SetActive(true);
        StartCoroutine(startActionWithDelay(delay, () =>
        {
            Open(withPixel);
        }));
    }

    /// <summary>
    /// Waits by polling Time.timeSinceLevelLoad once per frame. With delay 0, the loop is skipped
    /// and the action runs inside StartCoroutine itself. With delay 1.5, it runs on the first frame
    /// at least 1.5 seconds later.
    /// </summary>
    public IEnumerator startActionWithDelay(float delay, Action action)
    {
        float startTime = Time.timeSinceLevelLoad;

        while (Time.timeSinceLevelLoad - startTime < delay)
        {
            yield return null;
        }

        if (action != null)
            action();

        yield break;
    }

    void OnDisable()
    {
        Yes.onTap -= OnYesTap;
        onClose -= OnClose;
    }

    void OnDestroy()
    {
        Yes.onTap -= OnYesTap;
    }


    private void OnYesTap(GKBase self, int tapCount)
    {
        playBtnClickMusic();
        if (YesTap != null)
            YesTap();
    }
}
