/*
 * Runs a find-the-objects popup in which the player taps objects and each counts as found
 * according to its type. OnShow resets every object, hooks its OnTap to On_SimpleTap, fades the
 * popup material's tint alpha from 0 to 1 over 3 seconds, then plays the intro and starts the
 * PlayHint loop. findIndex counts the finds, and when it reaches findItemsCount the outro plays
 * and Played is invoked after it. OnClose fades out, unhooks the objects, sets isClosed and stops
 * the hints. Speech and effects use separate AudioSources, and each loaded clip is unloaded before
 * the next replaces it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FindPopUp : PopUpBase
{
    public GameObject container;
    public Material PopUpMaterial;
    public string introSound;
    public string outroSound;
    /// <summary>
    /// Number of advancing finds needed to end the game; it is compared for equality with findIndex
    /// after each tap.
    /// </summary>
    public int findItemsCount;
    /// <summary>
    /// Target positions for BY_POSLIST objects, indexed by findIndex, so the Nth find lands at
    /// entry N-1 and the list needs an entry for each such find.
    /// </summary>
    public List<Vector3> positionsList;
    /// <summary>
    /// Sets PlayHint's mode: BY_INDEX hints only the object due next, and any other value cycles
    /// through all unfound hints.
    /// </summary>
    public FindPopUpObjectType popUpType;

    [SerializeField]
    public List<FindPopUpObject> objects2Find;

    /// <summary>
    /// Count of finds so far; it is also the order index the next BY_INDEX object must match.
    /// </summary>
    private int findIndex;

    private AudioClip speechSound;
    private AudioClip sfxSound;
    private IEnumerator playHint;

    /// <summary>
    /// Taps on found objects are ignored. HIDDEN only plays its tap sound. BY_INDEX counts only the
    /// object due next: with findIndex 2, an object with order index 3 just plays its tap sound.
    /// BY_POSLIST sends the object to the next list position. MOVABLE and HIDE become found without
    /// advancing findIndex, so they never bring the game to its end.
    /// </summary>
    private void On_SimpleTap(FindPopUpObject findObject)
    {
        if (findObject == null || findObject.isFound)
            return;
        PlaySFXSound(findObject.onTapSFX);
        if (findObject.type == FindPopUpObjectType.HIDDEN)
        {
            PlaySound(findObject.onTapSound);
            return;
        }
        if (findObject.type == FindPopUpObjectType.BY_INDEX)
        {
            if (findObject.findOrderIndex == findIndex)
            {
                findObject.SetFound();
                PlaySound(findObject.onAfterFoundSound);
                findIndex++;
            }
            else
            {
                PlaySound(findObject.onTapSound);
            }
        }
        else if (findObject.type == FindPopUpObjectType.BY_POSLIST)
        {
            findObject.underPopUpPosition = positionsList[findIndex];
            findObject.SetFound();
            PlaySound(findObject.onAfterFoundSound);
            findIndex++;
        }
        else if (findObject.type == FindPopUpObjectType.MOVABLE)
        {
            findObject.SetFound();
            PlaySound(findObject.onAfterFoundSound);
        }
        else if (findObject.type == FindPopUpObjectType.BY_RANDOM)
        {
            findObject.SetFound();
            PlaySound(findObject.onAfterFoundSound);
            findIndex++;
        }
        else if (findObject.type == FindPopUpObjectType.HIDE)
        {
            findObject.SetFound();
        }
        // An outro shorter than 0.01 seconds, including an empty name that returns 0, is replaced
        // by 2 seconds before Played runs.
        if (findIndex == findItemsCount)
        {
            float time = PlaySound(outroSound);

            if (time < 0.01f)
            {
                time = 2.0f;
            }

            Invoke("Played", time);
        }
    }
    /// <summary>
    /// Counts time down to 0 and lerps the tint alpha from its current value toward alpha, so the
    /// first frame keeps the start value; OnComplete runs after the last step.
    /// </summary>
    private IEnumerator FadeTo(float time, float alpha, System.Action OnComplete = null)
    {
        var tempColor = PopUpMaterial.GetColor("_TintColor");
        float originAlpha = tempColor.a;
        float originalTime = time;
        while (time >= 0f)
        {
            tempColor.a = Mathf.Lerp(alpha, originAlpha, time / originalTime);
            PopUpMaterial.SetColor("_TintColor", tempColor);
            time -= Time.deltaTime;
            yield return null;
        }
        if (OnComplete != null)
        {
            OnComplete();
        }
    }

    /// <summary>
    /// Plays &lt;language&gt;/&lt;soundName&gt; on this object's AudioSource, stopping whatever was
    /// playing and unloading the previous speech clip, and returns the clip length in seconds; an
    /// empty name returns 0 and leaves the audio alone.
    /// </summary>
    float PlaySound(string soundName)
    {
        if (string.IsNullOrEmpty(soundName))
        {
            return 0;
        }

        if (this.gameObject.GetComponent<AudioSource>() == null)
        {
            this.gameObject.AddComponent<AudioSource>();
        }
        this.gameObject.audio.Stop();

        if (speechSound != null)
        {
            AssetBundleManager2.instance.UnloadResourceAsset(speechSound);
        }
        soundName = LanguagesManager.sharedObject().currentLanguage + "/" + soundName;

        speechSound = AssetBundleManager2.instance.LoadResouce(soundName) as AudioClip;

		iOSBinding.instance.Log (soundName);

        this.gameObject.audio.clip = speechSound;
        this.gameObject.audio.Play();
        return speechSound.length;
    }

    /// <summary>
    /// Same as PlaySound but on the container's AudioSource with its own clip field, so an effect
    /// and speech can play together.
    /// </summary>
    float PlaySFXSound(string soundName)
    {
        if (string.IsNullOrEmpty(soundName))
        {
            return 0;
        }

        if (container.GetComponent<AudioSource>() == null)
        {
            container.AddComponent<AudioSource>();
        }
        container.audio.Stop();

        if (sfxSound != null)
        {
            AssetBundleManager2.instance.UnloadResourceAsset(sfxSound);
        }
        soundName = LanguagesManager.sharedObject().currentLanguage + "/" + soundName;

        sfxSound = AssetBundleManager2.instance.LoadResouce(soundName) as AudioClip;

        iOSBinding.instance.Log(soundName);

        container.audio.clip = sfxSound;
        container.audio.Play();
        return sfxSound.length;
    }

    /// <summary>
    /// Variant used for the intro and hints: it returns 0 without playing if speech is already
    /// playing, so a hint never cuts into the intro or a found sound. It shares speechSound with
    /// PlaySound.
    /// </summary>
    float PlayHintIntroOutro(string soundName)
    {
        if (string.IsNullOrEmpty(soundName))
        {
            return 0;
        }
        if (this.gameObject.audio!= null && this.gameObject.audio.isPlaying)
            return 0;

        if (this.gameObject.GetComponent<AudioSource>() == null)
        {
            this.gameObject.AddComponent<AudioSource>();
        }
        this.gameObject.audio.Stop();
        if (speechSound != null)
        {
            AssetBundleManager2.instance.UnloadResourceAsset(speechSound);
        }
        soundName = LanguagesManager.sharedObject().currentLanguage + "/" + soundName;
        speechSound = AssetBundleManager2.instance.LoadResouce(soundName) as AudioClip;

		iOSBinding.instance.Log (soundName);

        this.gameObject.audio.clip = speechSound;
        this.gameObject.audio.Play();
        return speechSound.length;
    }

    void StartGame()
    {
        this.container.SetActive(true);
        
        foreach (var one in objects2Find)
        {
            one.SetNotFound();
            one.OnTap += On_SimpleTap;
        }
        findIndex = 0;
        // Alpha starts at 0 so the fade-in begins fully transparent.
        var tutorColor = PopUpMaterial.GetColor("_TintColor");
        tutorColor.a = 0;
        PopUpMaterial.SetColor("_TintColor", tutorColor);

        // The intro and the hint loop start only after the 3-second fade-in finishes.
        StartCoroutine(FadeTo(3f, 1f, () =>
        { PlayHintIntroOutro(introSound);
        
        playHint = PlayHint();
        StartCoroutine(playHint);
        }));
        
    }
    void EndGame()
    {
        // Taps stay hooked until the fade-out completes; then the objects are unhooked and
        // isClosed is set.
        StartCoroutine(FadeTo(1.0f, 0.0f, () =>
        {
            this.container.SetActive(false);
            foreach (var one in objects2Find)
            {
                one.OnTap -= On_SimpleTap;
            }
            isClosed = true;
        }));
      
    }

    protected override void OnShow()
    {
        
        StartGame();
    }

    protected override void OnClose()
    {
        EndGame();
        if (playHint != null)
        {
            StopCoroutine(playHint);
        }
    }

    /// <summary>
    /// Collects unfound objects that have a hint sound, each listed once.
    /// </summary>
    List<FindPopUpObject> GetNotFoundHints()
    {
        List<FindPopUpObject> HintList = new List<FindPopUpObject>();
        foreach (FindPopUpObject findObject in objects2Find)
        {
            if (!findObject.isFound && !string.IsNullOrEmpty(findObject.hintIfNotFound))
            {
                if (!HintList.Contains(findObject))
                {
                    HintList.Add(findObject);
                }
            }
        }
        return HintList;
    }

    /// <summary>
    /// Repeats until no unfound object has a hint. In other modes it plays each hint in turn, waits
    /// its length plus 10 seconds, and restarts from a fresh list as soon as the count changes. In
    /// BY_INDEX mode it plays only the hint of the object due next and checks again next frame if
    /// none matches.
    /// </summary>
    private IEnumerator PlayHint()
    {
        bool isHintExist = true;
        while (isHintExist)
        {
            if (popUpType != FindPopUpObjectType.BY_INDEX)
            {
                List<FindPopUpObject> hintList = GetNotFoundHints();
                int currentCount = hintList.Count;
                if (currentCount == 0)
                {
                    isHintExist = false;
                    yield break;
                }
                foreach (FindPopUpObject hint in hintList)
                {
                    float time = PlayHintIntroOutro(hint.hintIfNotFound);
                    // A 0 from PlayHintIntroOutro (speech busy) still waits the full 10 seconds.
                    yield return new WaitForSeconds(time + 10.0f);
                    List<FindPopUpObject> hintList_ = GetNotFoundHints();
                    int currentCount_ = hintList_.Count;
                    if (currentCount_ == 0 )
                    {
                        isHintExist = false;
                        yield break;
                    }
                    if (currentCount_ != currentCount)
                    {
                        break;
                    }
                }
            }
            else
            {
                List<FindPopUpObject> hintList = GetNotFoundHints();
                int currentCount = hintList.Count;
                if (currentCount == 0)
                {
                    isHintExist = false;
                    yield break;
                }
                foreach (FindPopUpObject hint in hintList)
                {
                    if (hint.findOrderIndex == findIndex)
                    {
                        float time = PlayHintIntroOutro(hint.hintIfNotFound);
                        yield return new WaitForSeconds(time + 10.0f);
                        break;
                    }
                }
            }
            yield return null;
        }
    }
}
