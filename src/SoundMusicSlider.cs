/*
 * Turns taps and drags on a box-collider track into a value from 0 to 1 and raises onValueChanged
 * with it. Awake caches the object and enlarges the handle's collider. Init must follow Awake
 * because it reads that collider; it snapshots the track's world bounds. The EasyTouch tap and
 * drag handlers then set an x position and report it as a fraction of those bounds.
 */
using UnityEngine;

public delegate void ValueChanged(float value);

public class SoundMusicSlider : MonoBehaviour
{
    public event ValueChanged onValueChanged;

    void OnValueChanged()
    {
        // Value is the share of the track width left of currentXPos; e.g. left border x -2, width
        // 4 and currentXPos 1 give 0.75.
        if (onValueChanged != null)
        {
            onValueChanged((currentXPos - widjetLeftBorder.x) / widjetActiveSize.x);
        }
    }

    public GameObject button;
    private GameObject widjet;

    private Transform widjetTransform;

    private Vector3 widjetActiveSize;

    private BoxCollider widjetBoxCollider;

    private BoxCollider buttonCollider;

    private Vector3 widjetLeftBorder;
    private Vector3 widjetRightBorder;
    private Vector3 widjetCenter;

    private float currentXPos;

    void Awake()
    {
        Singleton<iOSBinding>.instance.Log("SoundMusicSlider Awake()");
        widjet = gameObject;
        buttonCollider = button.GetComponent<BoxCollider>();
        // Enlarges the handle collider 1.5 times on every axis; Init copies its new height onto
        // the track collider.
        buttonCollider.size *= 1.5f;
        Singleton<iOSBinding>.instance.Log("buttonCollider: " + buttonCollider.size);
    }

    public void Init()
    {
        Singleton<iOSBinding>.instance.Log("SoundMusicSlider Init()");

        if (widjet != null)
        {
            Singleton<iOSBinding>.instance.Log("SoundMusicSlider Init() widjet != null");


            widjetTransform = widjet.transform;
            widjetBoxCollider = widjet.GetComponent<BoxCollider>();

            widjetBoxCollider.size = new Vector3(widjetBoxCollider.size.x, buttonCollider.size.y, widjetBoxCollider.size.z);
            Singleton<iOSBinding>.instance.Log("widjetBoxCollider: " + widjetBoxCollider.size);

            // Bounds are captured once; if the track later moves or scales, values use the old
            // borders until Init runs again.
            widjetActiveSize = widjetBoxCollider.bounds.size;
            widjetCenter = widjetTransform.position;
            currentXPos = widjetCenter.x;
            widjetLeftBorder = widjetBoxCollider.bounds.min;
            widjetRightBorder = widjetBoxCollider.bounds.max;
        }
        else
        {
            Singleton<iOSBinding>.instance.LogError("Widjet and Handel are not correct");
        }
    }

    void OnEnable()
    {
        EasyTouch.On_SimpleTap += new EasyTouch.SimpleTapHandler(On_SimpleTap);
        EasyTouch.On_Drag += new EasyTouch.DragHandler(On_Drag);
    }

    void OnDisable()
    {
        // Removing a fresh delegate instance works because delegates compare equal by target and
        // method.
        EasyTouch.On_SimpleTap -= new EasyTouch.SimpleTapHandler(On_SimpleTap);
        EasyTouch.On_Drag -= new EasyTouch.DragHandler(On_Drag);
    }

    void OnDestroy()
    {
        EasyTouch.On_SimpleTap -= new EasyTouch.SimpleTapHandler(On_SimpleTap);
        EasyTouch.On_Drag -= new EasyTouch.DragHandler(On_Drag);
    }

    void On_SimpleTap(Gesture gesture)
    {
        if (gesture.pickObject == widjet)
        {
            // The touch is projected at the track's depth; a tap is not clamped, relying on the
            // hit falling on the track collider.
            Vector3 touchToWorld = gesture.GetTouchToWordlPoint(widjetLeftBorder.z, true);
            currentXPos = touchToWorld.x;
            OnValueChanged();
        }
    }

    void On_Drag(Gesture gesture)
    {
        Vector3 touchToWorld = gesture.GetTouchToWordlPoint(widjetLeftBorder.z, true);

        if (gesture.pickObject == widjet)
        {
            float curretnPositionOnX = 0.0f;

            // Drag x is clamped to the borders, keeping the reported value between 0 and 1 when
            // the finger passes either end.
            if (touchToWorld.x > widjetRightBorder.x)
            {
                curretnPositionOnX = widjetRightBorder.x;
            }
            else if (touchToWorld.x < widjetLeftBorder.x)
            {
                curretnPositionOnX = widjetLeftBorder.x;
            }
            else
            {
                curretnPositionOnX = touchToWorld.x;
            }

            currentXPos = curretnPositionOnX;
            OnValueChanged();
        }
    }
}
