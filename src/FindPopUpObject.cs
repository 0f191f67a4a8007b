/*
 * Tappable object of the find popup. While enabled it listens to EasyTouch touch starts and reacts
 * only when the touch picked its own GameObject: it calls OnTap at once when scaleOnTap is off,
 * otherwise after a 0.3-second squash animation. SetNotFound and SetFound switch between the
 * object shown on the popup (onPopUpGO) and its counterpart (underPopUpGO), which on finding is
 * tweened over 1 second from the on-popup position to the under-popup position, scale and
 * rotation.
 */
using UnityEngine;
using System.Collections;

public class FindPopUpObject : MonoBehaviour
{
    public string name;
    public FindPopUpObjectType type;
    /// <summary>
    /// Order in which a BY_INDEX object must be found, compared with the popup's find count.
    /// </summary>
    public int findOrderIndex;
    
    [HideInInspector]
    public bool isFound;

    public bool scaleOnTap = true;

    public GameObject onPopUpGO;
    public GameObject underPopUpGO;

    public System.Action<FindPopUpObject> OnTap;


    public Vector3 onPopUpPosition = Vector3.zero;
    public Vector3 onPopUpScale = Vector3.zero;
    public Vector3 onPopUpRotate = Vector3.zero;
    public Vector3 underPopUpPosition = Vector3.zero;
    public Vector3 underPopUpScale = Vector3.zero;
    public Vector3 underPopUpRotate = Vector3.zero;

    public string onTapSound = string.Empty;
    public string onAfterFoundSound = string.Empty;
    public string hintIfNotFound = string.Empty;
    public string onTapSFX = string.Empty;

    /// <summary>
    /// Scale recorded in Awake; the squash always returns to it.
    /// </summary>
    private Vector3 initialScale;

    /// <summary>
    /// Non-null while the squash runs, so touches during it are ignored.
    /// </summary>
    private IEnumerator scaleUpDown;

    void Awake()
    {
        initialScale = gameObject.transform.localScale;
    }

    void OnEnable()
	{
        EasyTouch.On_TouchStart += On_TouchStart;
	}


	void OnDisable()
	{
        EasyTouch.On_TouchStart -= On_TouchStart;
	}

	// Touch
	private void On_TouchStart(Gesture gesture)
	{
        if (!scaleOnTap)
        {
            if (OnTap != null && gesture.pickObject == gameObject)
            {
                OnTap(this);
            }
            return;
        }
        if (gesture.pickObject == gameObject && scaleUpDown == null)
        {
            scaleUpDown = ScaleUpDown();
            StartCoroutine(scaleUpDown);

        }
	}


    IEnumerator ScaleUpDown()
    {
        // Squashes to 80% width and 130% height in 0.15 seconds, then back in 0.15; the handle is
        // cleared before OnTap so the handler may start another squash.
        iTween.ScaleTo(gameObject, new Vector3(initialScale.x * 0.8f, initialScale.y * 1.3f, initialScale.z), 0.15f);
        yield return new WaitForSeconds(0.15f);
        iTween.ScaleTo(gameObject, initialScale, 0.15f);
        yield return new WaitForSeconds(0.15f);
        scaleUpDown = null;
        if (OnTap != null)
        {
            OnTap(this);
        }
    }

    public void SetNotFound()
    {
        if (onPopUpGO != null)
        {
            onPopUpGO.SetActive(true);
        }
        if (underPopUpGO != null)
        {
            // MOVABLE keeps its under object active and puts it back at the on-popup pose; other
            // types hide it until SetFound.
            switch (type)
            {
                case FindPopUpObjectType.MOVABLE:
                    {
                        // Builds the rotation by converting the Euler angles.
                        underPopUpGO.transform.rotation = Quaternion.Euler(onPopUpRotate);
                        underPopUpGO.transform.localScale = onPopUpScale;
                        underPopUpGO.transform.localPosition = onPopUpPosition;
                        break;
                    }
                default:
                    {
                        underPopUpGO.SetActive(value: false);
                        underPopUpGO.transform.rotation = Quaternion.Euler(onPopUpRotate);
                        underPopUpGO.transform.localScale = onPopUpScale;
                        break;
                    }
            }
        }
        isFound = false;
    }
    public void SetFound()
    {
        if (onPopUpGO != null)
        {
            onPopUpGO.SetActive(false);
        }
        if (underPopUpGO != null)
        {
            // The tween starts from onPopUpPosition, whatever pose the object had before.
            underPopUpGO.transform.localPosition = onPopUpPosition;
            underPopUpGO.SetActive(true);

            iTween.MoveTo(underPopUpGO, iTween.Hash("position", underPopUpPosition, "islocal", true, "time", 1f, "easetype", iTween.EaseType.linear));

            iTween.ScaleTo(underPopUpGO, iTween.Hash("scale", underPopUpScale, "islocal", true, "time", 1f, "easetype", iTween.EaseType.linear));

            iTween.RotateTo(underPopUpGO, iTween.Hash("rotation", underPopUpRotate, "islocal", true, "time", 1f, "easetype", iTween.EaseType.linear));
        }
        isFound = true;
    }
}
