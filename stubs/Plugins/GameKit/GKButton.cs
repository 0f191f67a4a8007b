// Stand-in for GameKit's GKButton: while a finger is on `button` it shows `buttonOver` and, if `scale`, enlarges the button.
using UnityEngine;

public class GKButton : MonoBehaviour
{
	public GKObject button;
	public GKObject buttonOver;
	public bool scale = true;
	Vector3 restScale;
	bool pressed;

	void OnEnable()
	{
		if (button == null)
			button = GetComponent<GKObject>();
		if (button == null)
			return;
		button.onFingerDown += Press;
		button.onFingerUp += Release;
		button.onFingerOut += Release;
	}

	void OnDisable()
	{
		if (button == null)
			return;
		Release(button);
		button.onFingerDown -= Press;
		button.onFingerUp -= Release;
		button.onFingerOut -= Release;
	}

	void Press(GKBase sender)
	{
		if (pressed)
			return;
		pressed = true;
		if (buttonOver != null)
			buttonOver.gameObject.SetActive(true);
		if (scale)
		{
			restScale = button.transform.localScale;
			button.transform.localScale = restScale * 1.1f;
		}
	}

	void Release(GKBase sender)
	{
		if (!pressed)
			return;
		pressed = false;
		if (buttonOver != null)
			buttonOver.gameObject.SetActive(false);
		if (scale && button != null)
			button.transform.localScale = restScale;
	}
}
