/*
 * A find-the-objects pop-up. OnShow loads a background and one texture per TapObject from the
 * current book's assets and fades them in. Each tap plays that object's sound, scales it to
 * scaleTo and moves it to its shelf position. Once the tap count reaches the number of objects,
 * the method named Played is invoked half a second after a move ends. OnClose fades everything out
 * and, once the background fade ends, unloads the loaded assets and sets isClosed.
 */
using System;
using UnityEngine;

public class PopUpTask : PopUpBase
{
    [Serializable]
    public class TapObject
    {
        public string soundOnTap;
        public string texturename;

        [HideInInspector]
        public Texture2D texture;
        public Vector3 positionOnPopUp;
        /// <summary>
        /// Target of the 0.5-second move that follows a tap on this object.
        /// </summary>
        public Vector3 positionOnDownShelf;
        /// <summary>
        /// Target x and y scale after a tap, reached over 0.5 seconds; z is not tweened.
        /// </summary>
        public float scaleTo=1.0f;
    }

    public GKBase self;
    Texture2D bgTexture;

    public string bgTextureName;

    private GKObject bg;

    public TapObject[] objectsToFind;
    /// <summary>
    /// Local position that OnShow gives the background.
    /// </summary>
    [HideInInspector]
    public Vector3 position;

    /// <summary>
    /// Taps counted since OnClose last reset it; compared with objectsToFind.Length to detect
    /// completion.
    /// </summary>
    int objectCount=0;

    GKObject[] objectsToTap;

    AudioClip sound;

    public float scaleFactor=1.0f;

    /// <summary>
    /// Adds an AudioSource on first use, stops the current clip and unloads the previous one. It
    /// then loads soundName from the current book's sound folder and plays it.
    /// </summary>
    void PlaySound(string soundName){
        if (gameObject.GetComponent<AudioSource>() == null)
        {
            this.gameObject.AddComponent<AudioSource>();
        }
        audio.Stop();
        if(sound!=null){
            Singleton<AssetBundleManager2>.instance.unloadAsset(sound);
        }
        sound = Singleton<AssetBundleManager2>.instance.GetResource(Singleton<BooksManager>.instance.currentBook + "_sounds/" + soundName) as AudioClip;
        audio.clip = sound;
        audio.Play();
    }

    protected override void OnShow()
    {
        // Clears the children left from an earlier show so objects are not duplicated.
        DestroyRecursive(transform);
        self.opacity = 0.0f;
        CustomFunctions.SetActiveRecursively(this.gameObject,true);
        bgTexture = Singleton<AssetBundleManager2>.instance.GetResource(Singleton<BooksManager>.instance.currentBook + "/" + bgTextureName) as Texture2D;
        bg = GameKit.CreateDicedObject(transform, "PopUp", bgTexture,
                                       GameKit.Anchor.CenterCenter, 1, 1,
                                       new float[] { scaleFactor },
                                       new float[] { scaleFactor });
        bg.transform.localPosition = position;
        bg.gameObject.layer = 8;
        bg.opacity = 0.0f;
        if (objectsToFind != null)
        {
            objectsToTap = new GKObject[objectsToFind.Length];
            for (int i = 0; i < objectsToFind.Length; i++)
            {

                Singleton<iOSBinding>.instance.Log(objectsToFind[i].texturename);
                objectsToFind[i].texture = Singleton<AssetBundleManager2>.instance.GetResource(Singleton<BooksManager>.instance.currentBook + "/" + objectsToFind[i].texturename) as Texture2D;
                // Each object is named by its index so OnTap can parse the name back into an
                // objectsToFind slot.
                objectsToTap[i] = GameKit.CreateDicedObject(transform, i.ToString(), objectsToFind[i].texture,
                                                           GameKit.Anchor.CenterCenter, 1, 1,
                                                           new float[] { scaleFactor },
                                                           new float[] { scaleFactor });
                objectsToTap[i].transform.localPosition = objectsToFind[i].positionOnPopUp;
                objectsToTap[i].gameObject.layer = 8;
                objectsToTap[i].opacity = 0.0f;
                objectsToTap[i].onTap += OnTap;
                objectsToTap[i].gameObject.AddComponent<BoxCollider>();
                Tween.OpacityTo(objectsToTap[i], "to", 1, "time", 1f);
            }
        }
        Tween.OpacityTo(bg, "to", 1, "time", 1f);
    }
    void OnTap(GKBase gkbase,int tapCount){
        int id = int.Parse(gkbase.name);
        objectCount++;
        PlaySound(objectsToFind[id].soundOnTap);
        Tween.ScaleTo(gkbase.gameObject, "x", objectsToFind[id].scaleTo,"y", objectsToFind[id].scaleTo, "time", 0.5f);
        Tween.MoveTo(gkbase.gameObject, 
                     "x", objectsToFind[id].positionOnDownShelf.x,
                     "y", objectsToFind[id].positionOnDownShelf.y,
            "z", objectsToFind[id].positionOnDownShelf.z,
                     "time", 0.5f,
                     "oncomplete", new TweenCallback(() =>
                     {
                         // Any move that ends once the count equals the total schedules Played.
                         // CancelInvoke keeps a single call pending, 0.5 seconds after the last
                         // such move.
                         if(objectsToFind!=null && objectsToFind.Length==objectCount){
                             CancelInvoke("Played");
                             Invoke("Played", 0.5f);
                         }
                     }));
        // Removing the collider stops later taps on this object, so each object adds to
        // objectCount once.
        Destroy(objectsToTap[id].gameObject.GetComponent<BoxCollider>());
    }

    /// <summary>
    /// Stops a fade-in still running on the background, resets the count and fades everything out
    /// over a second. Assets are unloaded and isClosed is set only when the background fade
    /// completes.
    /// </summary>
    protected override void OnClose(){
        Tween.Stop(bg);
        objectCount=0;
        if (objectsToTap != null)
        {
            for (int i = 0; i < objectsToTap.Length; i++)
            {
                Tween.OpacityTo(objectsToTap[i], "to", 0, "time", 1f);
            }
        }

        Tween.OpacityTo(bg, "to", 0, "time", 1f,"oncomplete",new TweenCallback(() => {
            foreach (TapObject obj in objectsToFind)
            {
                Singleton<AssetBundleManager2>.instance.unloadAsset(obj.texture);
            }
            Singleton<AssetBundleManager2>.instance.unloadAsset(sound);
            Singleton<AssetBundleManager2>.instance.unloadAsset(bgTexture);
            bgTexture=null;
            sound = null;
            isClosed=true;
        }));
    }

    /// <summary>
    /// Destroys every descendant depth-first. Unity defers Destroy to the end of the frame, so
    /// childCount and GetChild stay valid during the loop.
    /// </summary>
    void DestroyRecursive(Transform trans){
        int childs = trans.childCount; 
        if (childs > 0)
        { 
            for (int i = 0; i < childs; i++){
                Transform child = trans.GetChild(i);
                DestroyRecursive(child);
                Destroy(child.gameObject);
            }
        }
    }
}
