/*
 * Manages a row of pop-up icons over a book page and the pop-ups they open, keeping items and
 * popups as parallel arrays matched by index. SetPopUpActive builds the icons once and then
 * activates an item. A tap on an active or played icon reaches OnItemTap through
 * PopUpItem.ItemPressed, which closes any other open pop-up, locks the book, hides the icons,
 * pauses running events and shows the chosen pop-up. The pop-up's OnPlayed or OnClosed then
 * unlocks the book, clears currentPopUp, brings the icons back and resumes the paused events.
 * currentPopUp is the shared state, and -1 means no pop-up is open.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PopUpManager : MonoBehaviour
{
    public Book book;
    public GameObject itemsContainer;

    /// <summary>
    /// Parallel to items: popups[i] is the pop-up opened by items[i], so CreatePopUpIcons needs at
    /// least items.Length entries here.
    /// </summary>
    public PopUpBase[] popups;
    [SerializeField]
    public PopUpItem[] items;

    private bool isCreated;

    /// <summary>
    /// Index into items and popups of the open pop-up, or -1 when none is open; the handlers below
    /// test it with &gt;= 0 or &lt; 0.
    /// </summary>
    private int currentPopUp = -1;

    /// <summary>
    /// Events with a fixed time that PauseAllEvents stopped; PlayAllPausedEvents replays them, but
    /// a first play-through does not.
    /// </summary>
    private List<EventBase> talkAnimateEvents = new List<EventBase>();
    /// <summary>
    /// Events whose time is -1 that PauseAllEvents stopped; PlayAsyncEvents replays them after a
    /// first play-through and also after a close or replay.
    /// </summary>
    private List<EventBase> asyncTalkAnimateEvents = new List<EventBase>();

    /// <summary>
    /// One icon slot. It builds three overlapping buttons, one per popupIconType, and shows the one
    /// that matches the current state. A tap on any of them reports the slot's current state and
    /// index, not which button was hit.
    /// </summary>
    [Serializable]
    public class PopUpItem
    {
        /// <summary>
        /// Index of this slot in PopUpManager.items. CreateButton sets it, and it is sent with
        /// every ItemPressed.
        /// </summary>
        private int popUpIndex;
        public enum popupIconType
        {
            UNACTIVE,
            ACTIVE,
            ALREADY_PLAYED
        }

        public enum popupStartingType
        {
            AUTO_PLAY,
            ICON_TAP
        }

        /// <summary>
        /// AUTO_PLAY opens the pop-up as soon as SetPopUpActive activates this slot; ICON_TAP waits
        /// for a tap on the icon.
        /// </summary>
        public popupStartingType startingType;


        [SerializeField]
        public Texture2D unactivNormal;
        [SerializeField]
        public Texture2D activNormal;
        [SerializeField]
        public Texture2D activPressed;
        [SerializeField]
        public Texture2D playedNormal;
        [SerializeField]
        public Texture2D playedPressed;

        /// <summary>
        /// Each is stopped with Stop(false) just before this slot's pop-up opens, ahead of the
        /// general pause in PauseAllEvents.
        /// </summary>
        [SerializeField]
        public EventBase[] eventsStopBeforePopUpShow;
        /// <summary>
        /// Played only the first time this slot's pop-up reports OnPlayed; replays of an already
        /// played pop-up skip them.
        /// </summary>
        [SerializeField]
        public EventBase[] eventsAfterPopUpPlayed;

        /// <summary>
        /// Raised on finger-up over any of the three buttons with the current state and the slot
        /// index; PopUpManager subscribes OnItemTap.
        /// </summary>
        public event Action<popupIconType,int> ItemPressed;

        private GKButton unactivButton;
        private GKButton activeButton;
        private GKButton playedButton;

        /// <summary>
        /// Used for every entry of both scale arrays when the button textures are diced.
        /// </summary>
        float btnScale = 0.65f;

        private popupIconType currentType;

        /// <summary>
        /// Reset and ChangeState bump this. A Reset fade callback acts only if no later Reset or
        /// ChangeState happened, so a state set in the meantime is not overwritten with UNACTIVE.
        /// </summary>
        private int stateVersion;

        public popupIconType GetState(){
            return currentType;
        }

        /// <summary>
        /// Disables input and fades the current state's button to 0 over one second. It then
        /// deactivates the button and records UNACTIVE without showing the unactive button, so the
        /// icon stays hidden until a later Show.
        /// </summary>
        public void Reset(){
            GKButton currentButton=null;

            switch(currentType){
                    case popupIconType.ACTIVE:
                    currentButton = activeButton;
                    break;
                    case popupIconType.ALREADY_PLAYED:
                    currentButton=playedButton;
                    break;
                    case popupIconType.UNACTIVE:
                    currentButton = unactivButton;
                    break;
                }
            currentButton.enabled=false;
            // Captured version: if ChangeState or another Reset runs during the fade, stateVersion
            // moves on and the callback returns without touching the slot.
            int version = ++stateVersion;
            Tween.OpacityTo(currentButton.button,
                                     "to", 0,
                                     "time", 1,
                                     "oncomplete", new TweenCallback(() =>{
                                         if (version != stateVersion)
                                             return;
                                         CustomFunctions.SetActiveRecursively(currentButton.gameObject, false);
                                         SetState(popupIconType.UNACTIVE);
                                     }));


        }

        /// <summary>
        /// Reactivates the button for the current state and fades it in over time seconds: to full
        /// opacity for ACTIVE and ALREADY_PLAYED, and to 0.5 for UNACTIVE.
        /// </summary>
        public void Show(float time){

            switch (currentType)
            {
                case popupIconType.ACTIVE:
                    activeButton.gameObject.SetActive(true);
                    activeButton.enabled = true;
                Tween.OpacityTo(activeButton.button,
                                 "to", 1,
                                 "time", time);
                    break;
                case popupIconType.ALREADY_PLAYED:
                    playedButton.gameObject.SetActive(true);
                    playedButton.enabled = true;
                Tween.OpacityTo(playedButton.button,
                                 "to", 1,
                                 "time", time);
                    break;
                case popupIconType.UNACTIVE:
                    unactivButton.gameObject.SetActive(true);
                    unactivButton.enabled = true;
                Tween.OpacityTo(unactivButton.button,
                                 "to", 0.5f,
                                 "time", time);
                    break;
                default:
                Singleton<iOSBinding>.instance.Log("UNKNOWN TYPE");
                    break;
            }
        }

        /// <summary>
        /// Disables input on all three buttons at once, then fades each to 0 over time seconds and
        /// deactivates it when its own fade ends, whatever the current state.
        /// </summary>
        public void Hide(float time)
        {
            activeButton.enabled = false;
            playedButton.enabled = false;
            unactivButton.enabled = false;

            Tween.OpacityTo(activeButton.button,
                                     "to", 0,
                                     "time", time,
                                     "oncomplete", new TweenCallback(() => {
                                         CustomFunctions.SetActiveRecursively(activeButton.gameObject, false);
                                     }));
            Tween.OpacityTo(unactivButton.button,
                                     "to", 0,
                                     "time", time,
                                     "oncomplete", new TweenCallback(() => {
                                         CustomFunctions.SetActiveRecursively(unactivButton.gameObject, false);
                                     }));
            Tween.OpacityTo(playedButton.button,
                                     "to", 0,
                                     "time", time,
                                     "oncomplete", new TweenCallback(() => {
                                         CustomFunctions.SetActiveRecursively(playedButton.gameObject, false);
                                     }));

        }

        /// <summary>
        /// Switches state at once, without a fade. All buttons are deactivated, then only the one
        /// for type is shown at opacity 1, or 0.5 for UNACTIVE. Bumping stateVersion cancels a
        /// pending Reset callback.
        /// </summary>
        public void ChangeState(popupIconType type){
            stateVersion++;
            if (activeButton != null)
                activeButton.gameObject.SetActive(false);
            if (unactivButton != null)
                unactivButton.gameObject.SetActive(false);
            if (playedButton != null)
                playedButton.gameObject.SetActive(false);
            currentType = type;
            switch (currentType)
            {
                case popupIconType.ACTIVE:
                    activeButton.gameObject.SetActive(true);
                    activeButton.enabled = true;
                    activeButton.button.opacity = 1.0f;
                    break;
                case popupIconType.ALREADY_PLAYED:
                    playedButton.gameObject.SetActive(true);
                    playedButton.enabled = true;
                    playedButton.button.opacity = 1.0f;
                    break;
                case popupIconType.UNACTIVE:
                    unactivButton.gameObject.SetActive(true);
                    unactivButton.enabled = true;
                    unactivButton.button.opacity = 0.5f;
                    break;
                default:
                Singleton<iOSBinding>.instance.Log("UNKNOWN TYPE");
                    break;
            }
        }

        /// <summary>
        /// Records type and hides every button without showing any, so the icon stays invisible
        /// until Show runs. Unlike ChangeState, it leaves stateVersion alone.
        /// </summary>
        public void SetState(popupIconType type)
        {
            if (activeButton != null)
                activeButton.gameObject.SetActive(false);
            if (unactivButton != null)
                unactivButton.gameObject.SetActive(false);
            if (playedButton != null)
                playedButton.gameObject.SetActive(false);
            currentType = type;
        }

        /// <summary>
        /// Builds the three buttons at the same localPosition under parent, prefixing buttonName,
        /// wires each to OnButtonPressed and starts in UNACTIVE with all of them hidden. It must
        /// run before Show, Hide, ChangeState or Reset, which all use the buttons.
        /// </summary>
        public void CreateButton(Transform parent, Vector3 localPosition,string buttonName,int popupIndex){
            popUpIndex = popupIndex;

            unactivButton = InitButtton(parent, localPosition, "Unactive" + buttonName, unactivNormal, unactivNormal,false);
            unactivButton.button.opacity = 0.5f;
            // The unactive button's pressed overlay is scaled to zero, so it never appears. Unlike
            // the other two buttons, this one is also built with scale false.
            unactivButton.buttonOver.scale = new Vector2(0, 0);

            activeButton  = InitButtton(parent, localPosition, "Active" + buttonName, activNormal, activPressed,true);

            playedButton  = InitButtton(parent, localPosition, "Played" + buttonName, playedNormal, playedPressed,true);

            unactivButton.buttonOver.onFingerUp += OnButtonPressed;
            activeButton.buttonOver.onFingerUp += OnButtonPressed;
            playedButton.buttonOver.onFingerUp += OnButtonPressed;
            SetState(popupIconType.UNACTIVE);
        }

        /// <summary>
        /// Creates the normal image with a collider, and as its child the pressed image with its
        /// own collider, which starts inactive and is moved 0.1 along negative z. The GKButton sits
        /// on the normal object. The normal image starts at opacity 0, so a new button stays
        /// invisible until Show or ChangeState raises it.
        /// </summary>
        GKButton InitButtton(Transform parent, Vector3 localPosition, string buttonName, Texture2D normalTexture, Texture2D pressedTexture,bool scale){
            GKButton button = null;
            GKObject normal = null, pressed = null;

            normal=GameKit.CreateDicedObject(parent,buttonName+"Normal",normalTexture,GameKit.Anchor.CenterCenter,3,3
                                          ,new float[] { btnScale, btnScale, btnScale },
                                          new float[] { btnScale, btnScale, btnScale });
            normal.gameObject.layer=8;
            normal.opacity = 0.0f;
            normal.gameObject.AddComponent<BoxCollider>();

            pressed = GameKit.CreateDicedObject(parent, buttonName +"Pressed", pressedTexture, GameKit.Anchor.CenterCenter, 3, 3
                                              , new float[] { btnScale, btnScale, btnScale },
                                              new float[] { btnScale, btnScale, btnScale });
            pressed.gameObject.layer=8;
            pressed.opacity = 1.0f;
            // Parenting makes the pressed image move and hide with the button; its localPosition
            // is zeroed after reparenting so it sits on the normal image's centre.
            pressed.transform.parent = normal.transform;
            pressed.transform.localPosition = Vector3.zero;
            pressed.gameObject.AddComponent<BoxCollider>();
            pressed.gameObject.SetActive(false);

            pressed.gameObject.transform.Translate(0,0,-0.1f);

            button=normal.gameObject.AddComponent<GKButton>();
            button.button=normal;
            button.buttonOver=pressed;
            button.scale=scale;
            normal.transform.localPosition=localPosition;
            return button;
        }

        /// <summary>
        /// Ignores which GKBase was hit and reports the slot's current state, so OnItemTap drops a
        /// press made while the slot is UNACTIVE.
        /// </summary>
        void OnButtonPressed(GKBase self){
            if (ItemPressed != null)
            {
                ItemPressed(currentType,popUpIndex);
            }

        }

    }

    /// <summary>
    /// Runs once, guarded by isCreated, so repeated SetPopUpActive calls add no duplicate buttons
    /// or handlers. Each popups[i] reports back through OnPlayed and OnClosed.
    /// </summary>
    void CreatePopUpIcons(){
        if(isCreated==false){
            for (int i=0;i<items.Length;i++){
                // Centres the icons on x = 0, one unit apart: for 3 items x is -1, 0 and 1; for 2
                // items it is -0.5 and 0.5.
                Vector3 pos=new Vector3(1*(i+0.5f)-1f*items.Length/2f,0,0);
                items[i].ItemPressed+=OnItemTap;
                items[i].CreateButton(itemsContainer.transform,pos,"PopUP"+i,i);
                popups[i].OnPlayed+=PopUpPlayed;
                popups[i].OnClosed+=PopUpClosed;
            }
            isCreated=true;
        }
    }

    /// <summary>
    /// Called when a pop-up reports it was played; does nothing while no pop-up is open.
    /// </summary>
    void PopUpPlayed(){
        if(currentPopUp>=0){
            // On the first play-through the slot is marked played, its after-play events run, and
            // only the paused events whose time is -1 resume, so the timed ones stay stopped. On a
            // replay every paused event resumes.
            if (items[currentPopUp].GetState() != PopUpItem.popupIconType.ALREADY_PLAYED)
            {
                items[currentPopUp].SetState(PopUpItem.popupIconType.ALREADY_PLAYED);
                foreach (EventBase eventBase in items[currentPopUp].eventsAfterPopUpPlayed)
                {
                    eventBase.Play();
                }
                PlayAsyncEvents();
            }else{
                PlayAllPausedEvents();
            }
            // Gives back the book input and camera control that OnItemTap took away.
            if(book!=null){
                book.isActive = true;
                book.isCameraActive = true;
            }
            currentPopUp = -1;

            // SetState above hid the slot's buttons; ShowIcons fades every slot in with its
            // current state, so a newly played slot shows its played button.
            ShowIcons();
        }
    }

    /// <summary>
    /// Called when the open pop-up reports closing. It unlocks the book, brings the icons back and
    /// resumes every paused event without marking the slot played.
    /// </summary>
    void PopUpClosed()
    {
        if (book != null)
        {
            book.isActive = true;
            book.isCameraActive = true;
        }
        currentPopUp = -1;

        ShowIcons();
        PlayAllPausedEvents();
    }

    /// <summary>
    /// Builds the icons on first use and switches items[index] to ACTIVE at once. It then opens
    /// that slot's pop-up for AUTO_PLAY, or fades the icons in if no pop-up is open. A negative
    /// index only fades the icons in, again only when no pop-up is open.
    /// </summary>
    public void SetPopUpActive(int index){
        CreatePopUpIcons();
        if(index>=0){
            items[index].ChangeState(PopUpItem.popupIconType.ACTIVE);
            if (items[index].startingType == PopUpItem.popupStartingType.AUTO_PLAY)
            {
                OnItemTap(PopUpItem.popupIconType.ACTIVE, index);
            }else{
                if (currentPopUp < 0)
                    ShowIcons();
            }
        }else{
            if (currentPopUp < 0)
                ShowIcons();
        }
    }

    /// <summary>
    /// Closes the open pop-up, if any, and fades every slot back to UNACTIVE over a second; the
    /// slots stay hidden until ShowIcons or ChangeState runs.
    /// </summary>
    public void ClosePopUps(){
        if (currentPopUp >= 0)
        {
            popups[currentPopUp].Close();
        }
        foreach (PopUpItem item in items)
        {
            item.Reset();
        }
        currentPopUp = -1;
    }


    /// <summary>
    /// Handles both icon taps and auto-play requests; taps on UNACTIVE icons are ignored.
    /// </summary>
    void OnItemTap(PopUpItem.popupIconType type, int popupIndex){
        if (type == PopUpItem.popupIconType.UNACTIVE)
            return;
        else
        {
            // When switching to another slot, the pop-up that is open now is asked to close first.
            if (currentPopUp >= 0 && currentPopUp != popupIndex)
            {
                popups[currentPopUp].Close();
            }
            // Opens the pop-up only if it is not already the open one and it reports isClosed;
            // otherwise nothing happens beyond the close above.
            if (currentPopUp != popupIndex && popups[popupIndex].isClosed==true)
            {
                if (book != null)
                {
                    book.isActive = false;
                    book.isCameraActive = false;
                }
                HideIcons();
                // The slot's own stop list runs before PauseAllEvents takes its snapshot of
                // playing events.
                foreach (EventBase eventBase in items[popupIndex].eventsStopBeforePopUpShow)
                {
                    eventBase.Stop(false);
                }
                PauseAllEvents();
                popups[popupIndex].Show();
                currentPopUp = popupIndex;
            }
        }
    }

    void ShowIcons(){
        foreach (var item in items)
        {
            item.Show(1f);
        }
    }

    void HideIcons()
    {
        foreach (var item in items)
        {
            item.Hide(1f);
        }
    }

    /// <summary>
    /// Replaces the saved lists with the events now in EventBase.playingEvents. Each one is stopped
    /// unless its exact type is EventShowPopUp, and it is sorted by time: -1 goes to the async
    /// list, any other value to the timed list.
    /// </summary>
    void PauseAllEvents(){
        talkAnimateEvents.Clear();
        asyncTalkAnimateEvents.Clear();
        Singleton<iOSBinding>.instance.Log(EventBase.playingEvents.Count);
        // Walking from the end keeps the remaining indices valid if stopping an event removes it
        // from playingEvents.
        for (int i = (EventBase.playingEvents.Count - 1); i >= 0; i--){
            Singleton<iOSBinding>.instance.Log(i + "\t" + EventBase.playingEvents[i] + "\t" + EventBase.playingEvents.Count);
            EventBase playingEvent=EventBase.playingEvents [i];
            // This is an exact type test, so a class derived from EventShowPopUp would still be
            // paused.
            if (playingEvent.GetType().Equals(typeof(EventShowPopUp))==false){
                if (playingEvent.time == -1)
                {
                    asyncTalkAnimateEvents.Add(playingEvent);
                }else{
                    talkAnimateEvents.Add(playingEvent);
                }
                playingEvent.Stop(false);
            }   
        }
    }

    /// <summary>
    /// Resumes timed events first, then those with time -1. The lists are not cleared here;
    /// PauseAllEvents clears them on its next run.
    /// </summary>
    void PlayAllPausedEvents(){
        foreach (EventBase item in talkAnimateEvents)
        {
            item.Play();
        }
        PlayAsyncEvents();
    }

    void PlayAsyncEvents(){
        foreach (EventBase item in asyncTalkAnimateEvents)
        {
            item.Play();
        }
    }
}
