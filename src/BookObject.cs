/*
 * Drives one visual element of a book page. Awake records its starting transform, each enable
 * restores it, and Tween calls on its transform and its GKObject animate appearing, hiding,
 * tapping and drag-dropping. SetRQ derives a value from index and passes it to the GKObject, its
 * BOAnimation entries and its state objects; setDefRQ repeats that down through child BookObjects.
 * currentState picks which entry of states is shown, by opacity. Show and HideWithAppearType use
 * the recorded initial transform as the pose each animation returns to or starts from. They also
 * set visible, which Tap checks, so hidden objects ignore taps.
 */
using UnityEngine;
using static GameKit;
using System.Collections.Generic;
public class BookObject : MonoBehaviour {
    /// <summary>
    /// Base of the value handed to SetRQ. SetRQ adds index * 3, so index 20 gives 3060 and index 21
    /// gives 3063.
    /// </summary>
    public static readonly int defaultQR = 3000;
    [HideInInspector]
    public bool dontRelease;
    [HideInInspector]
    public bool eventDrag;
    [HideInInspector]
    public EventDragedToPlaceBasni dragEvent;
    [HideInInspector]
    public bool visible;
    [HideInInspector]
    public GKObject gk;
    [HideInInspector]
    public GKText gkText;
    
    [HideInInspector]
    public Vector3 initialPosition;
    [HideInInspector]
    public Vector3 initialScale;
    [HideInInspector]
    public Vector3 initialRotation;
    
    private int _currentState = 0;
    /// <summary>
    /// Setting wraps the value by the count of states, makes that entry fully opaque and makes the
    /// rest transparent. With 3 states, setting 4 shows states[1]. When states is empty the setter
    /// returns and the stored index is left unchanged.
    /// </summary>
    public int currentState
    {
        get
        {
            return _currentState;
        }
        set{
            if(states.Count <= 0)
                return;
            _currentState = value % states.Count;
            for(int i = 0; i < states.Count; ++i)
            {
                states[i].opacity = (i == _currentState)?1:0;
            }
        }
    }

    public bool dragndrop = false;
    public event DropEvent onDropEvent;
    [HideInInspector]
    public int dragIndex;
    [HideInInspector]
    public bool dragObject = false;
    public string soundName = string.Empty;
    public AppearType appearType = AppearType.down2up;
    public bool resize = true;
    public int index = 20;
    public bool defaultShow;
    public List<BOAnimation> animations = new List<BOAnimation>();
    public List<GKObject> states;
    /// <summary>
    /// Static, so it is shared by every BookObject; Tap sets it to the object tapped most recently
    /// while visible.
    /// </summary>
    public static BookObject lastTapedObject;
    [HideInInspector]
    public bool enableTap = true;
    
    public enum AppearType
    {
        up2down,
        down2up,
        back2front,
        left2right,
        right2left,
        opacity,
        scale,
        customSB
    }
    
    /// <summary>
    /// Creates a fresh CoreAudio per call and loads the clip from the current book's sound folder
    /// through the page-loading path. The clip plays through this object's AudioSource, which Load
    /// adds if the object has none.
    /// </summary>
    protected void ClickMusic(string path)
    {
        CoreAudio _music = new CoreAudio();
        _music.AudioLoop = false;
        _music.Load(Singleton<BooksManager>.instance.currentBook + "_sounds/" + path, this.gameObject, true);
        _music.Play();
    }

    /// <summary>
    /// Reapplies SetRQ here, then recurses into direct children that carry a BookObject. A child
    /// without one stops the descent below it.
    /// </summary>
    public void setDefRQ()
    {
        SetRQ();
        for(int i = 0; i < transform.childCount; i++)
        {
            if(transform.GetChild(i).GetComponent<BookObject>() != null)
            {
                transform.GetChild(i).GetComponent<BookObject>().setDefRQ();
            }
        }
    }

    /// <summary>
    /// Resets SetRQ, the transform and the shown state each time the object is enabled, so a
    /// reopened page starts from the recorded pose rather than from wherever the last tween left
    /// it. SetRQ first makes each state transparent, then setting currentState to 0 shows the first
    /// state if there is one.
    /// </summary>
    private void OnEnable()
    {
        SetRQ();
        transform.localPosition = initialPosition;
        transform.localScale = initialScale;
        transform.localEulerAngles = initialRotation;
        currentState = 0;
    }


    /// <summary>
    /// Unity runs Awake before the first OnEnable, so the transform recorded here is what OnEnable
    /// and the animations return to. The GKObject starts transparent until Show makes it visible.
    /// </summary>
    public void Awake()
    {
        gk = gameObject.GetComponent<GKObject>();
        gkText = gameObject.GetComponent<GKText>();
        if(gk != null)
            gk.opacity = 0;

        SetRQ();

        initialPosition = transform.localPosition;
        initialScale = transform.localScale;
        initialRotation = transform.localEulerAngles;
    }

    /// <summary>
    /// Applies defaultQR + index * 3 to the GKObject and to each state object, and passes index to
    /// each BOAnimation. states must be non-null because it is iterated without a check. State
    /// objects are also made transparent here.
    /// </summary>
    protected virtual void SetRQ()
    {
        if(gk != null)
            gk.SetRQ(defaultQR + index * 3);

        foreach(BOAnimation a in animations)
        {
            a.InitAnimation(index);
        }

        foreach(GKObject anim_state in states)
        {
            anim_state.SetRQ(defaultQR + index * 3);
            anim_state.opacity = 0f;
        }
    }

    /// <summary>
    /// Objects without defaultShow are deactivated along with their children and marked not
    /// visible, so they stay hidden until something calls Show. The others animate in with their
    /// own appearType.
    /// </summary>
    public void Appear(float delay)
    {
        if (!defaultShow)
        {
            visible = false;
            CustomFunctions.SetActiveRecursively(gameObject, false);
        }
        else
            Show(delay, appearType);
    }

    /// <summary>
    /// Takes the scene-closing path, which squashes, drops and fades the object whatever its
    /// appearType, then deactivates it and its children.
    /// </summary>
    public void Hide(float delay)
    {
        HideWithAppearType(delay, appearType, true, 0.3f, true);
    }
    
    public void HideWithAppearType(float delay, AppearType _appear, bool hideChildren, float time = 0.3f, bool closeScene = false)
    {
        visible = false;
        // A zero time and delay skip animation: tweens on the GKObject stop and it turns
        // transparent at once. With hideChildren false the object is set active rather than
        // inactive, so it stays in the hierarchy but invisible.
        if (time < 0.00001 && delay < 0.00001)
        {
            Tween.Stop(gk);
            gk.opacity = 0f;
            CustomFunctions.SetActiveRecursively(gameObject, !hideChildren);
        }
        else
        {
            if (!closeScene)
            {
                if (_appear == AppearType.customSB)
                {
                    // customSB squashes the GKObject's scale and deactivates the object when that
                    // tween completes. It returns before the fade below, so BOAnimation default
                    // states are not faded.
                    Tween.ScaleTo(gk, "time", time, "x", initialScale.x * 0.8f, "y", initialScale.y * 1.2f, "oncomplete", new TweenCallback(delegate
                    {
                        CustomFunctions.SetActiveRecursively(gameObject, false);
                    }));
                    return;
                }

                if (_appear != AppearType.opacity)
                    Tween.ScaleTo(transform, "x", (0.8f) * initialScale.x, "y", (1.2f) * initialScale.y, "time", time, "delay", delay);
                // Movement and fade start 0.15 after the squash. For Hide(0.2) the squash starts
                // at 0.2, the drop and fade start at 0.35, and both end at 0.65.
                delay += 0.15f;
                // Only defaultShow objects slide: down2up moves to y -15 and up2down to y 15.
                if(defaultShow)
                {
                    switch(_appear)
                    {
                        case AppearType.down2up:
                        Tween.MoveTo(transform, "y", -15f, "time", time, "delay", delay);
                        break;
                    
                        case AppearType.up2down:
                        Tween.MoveTo(transform, "y", 15f, "time", time, "delay", delay);
                        break;
                    }
                }
            }
            else
            {
                Tween.ScaleTo(transform, "x", (0.8f) * initialScale.x, "y", (1.2f) * initialScale.y, "time", time, "delay", delay);
                delay += 0.15f;
                Tween.MoveTo(transform, "y", -15f, "time", time, "delay", delay);
            }


            // Deactivation happens in the fade's completion callback, so the object stays active
            // until the fade ends. hideChildren decides whether the whole subtree or just this
            // object is switched off.
            if (hideChildren)
            {
                Tween.OpacityTo(gk, "to", 0, "time", time, "delay", delay, "oncomplete", new TweenCallback(delegate
                {
                    CustomFunctions.SetActiveRecursively(gameObject, false);
                }));
            }
            else
            {
                Tween.OpacityTo(gk, "to", 0, "time", time, "delay", delay, "oncomplete", new TweenCallback(delegate
                {
                    gameObject.SetActive(false);
                }));
            }

            for (int i = 0; i < animations.Count; i++)
            {
                if (animations[i].defaultState != null)
                    Tween.OpacityTo(animations[i].defaultState, "to", 0, "time", time, "delay", delay);
            }
        }
    }
   
    public void MouseDown()
    {
    }

    /// <summary>
    /// For a drag object, the drop handler returns the new rest position, which replaces
    /// initialPosition. The object then glides there and, once it arrives, redoes setDefRQ if it is
    /// still a drag object.
    /// </summary>
    public void OnDrop(Vector3 dragStartPos)
    {
        if(dragObject)
        {
            initialPosition = onDropEvent.Invoke(this, initialPosition);
            Tween.MoveTo(transform, "position", initialPosition, "oncomplete", new TweenCallback(delegate{ if(dragObject) setDefRQ(); }));
        }
        // Unless dontRelease is set, the object returns to initialPosition, which for drag objects
        // is the position the handler just returned.
        if(!dontRelease)
            Tween.MoveTo(transform, "position", initialPosition);
        if(dragEvent != null && eventDrag)
            dragEvent.OnFinishDrag();
    }

    public virtual void Tap()
    {
        if(!visible)	return;

        lastTapedObject = this;
        
        if(soundName != string.Empty)
        {
            // A sound already playing on this object's AudioSource is stopped first, because
            // CoreAudio.Play does nothing while the source is playing.
            if(audio != null && audio.isPlaying)
                audio.Stop();
            ClickMusic(soundName);
        }
        
        // Squashes to 0.8 by 1.2 of the initial scale over 0.1, then returns to the initial scale
        // over another 0.1.
        if(tag == "BookObject" && resize)
        {
            Tween.ScaleTo(transform, "x", (0.8f) * initialScale.x, "y", (1.2f) * initialScale.y, "time", 0.1f, "oncomplete", new TweenCallback(delegate(){
                Tween.ScaleTo(transform, "x", (1f) * initialScale.x, "y", (1f) * initialScale.y, "time", 0.1f);
            }));
        }
        gk.OnTap(1);
    }
    
    /// <summary>
    /// Activates the object and its children before animating, so the tween targets are active. A
    /// zero time and delay place it at the recorded pose, fully opaque.
    /// </summary>
    public void Show(float _delay, AppearType _appearType, float time = 0.3f)
    {
        visible = true;
        CustomFunctions.SetActiveRecursively(gameObject, true);
        if (time < 0.00001 && _delay < 0.00001)
        {
            Tween.Stop(gk);
            gk.opacity = 1f;
            transform.localPosition = initialPosition;
            transform.localScale = initialScale;
        }
        else
        {
            transform.localScale = initialScale;
            Vector3 pos = initialPosition;
            
            // down2up starts the object at y -10 and up2down at y 15, and both tween y back to the
            // recorded value. Other types start at the recorded position.
            switch (_appearType)
            {
                case AppearType.down2up:
                    Tween.MoveTo(transform, "y", initialPosition.y, "time", time, "delay", _delay);
                    pos.y = -10f;
                    break;
                
                case AppearType.up2down:
                    Tween.MoveTo(transform, "y", initialPosition.y, "time", time, "delay", _delay);
                    pos.y = 15f;
                    break;
            }
            
            transform.localPosition = pos;
            gk.opacity = 0f;
            
            // opacity fades the GKObject, and each BOAnimation default state that exists, from 0
            // to 1 while keeping the recorded scale.
            if (_appearType == AppearType.opacity)
            {
                for (int i = 0; i < animations.Count; i++)
                {
                    if (animations[i].defaultState != null)
                    {
                        animations[i].defaultState.opacity = 0f;
                        Tween.OpacityTo(animations[i].defaultState, "to", 1, "time", time, "delay", _delay);
                    }
                }
                Tween.OpacityTo(gk, "to", 1, "time", time, "delay", _delay, "oncomplete", new TweenCallback(delegate
                {
                    CustomFunctions.SetActiveRecursively(gameObject, true);
                }));
            }
            else
            {
                // customSB starts squashed at 0.8 by 1.2, with z set to 1, and scales the GKObject
                // back to the recorded size.
                if(_appearType == AppearType.customSB)
                {
                    transform.localScale = new Vector3(initialScale.x * 0.8f, initialScale.y * 1.2f, 1f);
                    CustomFunctions.SetActiveRecursively(gameObject, true);
                    gk.opacity = 1f;
                    Tween.ScaleTo(gk, "time", time, "x", initialScale.x, "y", initialScale.y);
                    return;
                }
                gk.opacity = 1f;
                // Other types pop in. Scale stays zero until delay + 0.15, grows to 0.8 by 1.2
                // over 0.15, then settles to full size over another 0.15. Show(0.5) reaches the
                // squash at 0.8 and full size at 0.95.
                transform.localScale = new Vector3(0, 0, 0);
                
                
                Tween.ScaleTo(transform, "x", (0.8f) * initialScale.x, "y", (1.2f) * initialScale.y, "time", 0.15f, "delay", _delay + 0.15f, "oncomplete", new TweenCallback(delegate(){
                    Tween.ScaleTo(transform, "x", (1f) * initialScale.x, "y", (1f) * initialScale.y, "z", (1f) * initialScale.z, "time", 0.15f);
                }));
            }
        }
    }
    
    /// <summary>
    /// Tweens the scale back to the recorded size; SetMinScale below shrinks it to zero the same
    /// way.
    /// </summary>
    public void SetDefaultScale(float _delay, float _time)
    {
        Tween.ScaleTo(gameObject, "x", initialScale.x, "y", initialScale.y, "time", _time, "delay", _delay);
    }

    public void SetMinScale(float _delay, float _time)
    {
        Tween.ScaleTo(gameObject, "x", 0, "y", 0, "time", _time, "delay", _delay);
    }
}
