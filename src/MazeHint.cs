/*
 * Shows a hint overlay. Show activates the hint objects and the tap target pixel, fades the hint
 * objects to full alpha and pixel to 0.25 over one second, disables the pop-up close button and
 * starts a looping pulse on two circles. Tapping pixel calls onHintTap and then Hide, which fades
 * everything out and afterwards deactivates the objects and circles and re-enables the close
 * button. Each fade lerps the alpha of the material's _TintColor once per frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class MazeHint : MonoBehaviour
{
	[SerializeField]
	public CinderellaAnimation animation;

	public float fadeInTime = 0.33f;
	public float fadeOutTime = 0.33f;
	public float scaleUpTime = 0.33f;
	public float frameDelay = 0.1f;
	public float animDelay = 1f;

	public GameObject[] hintObjects;
	public GameObject[] circles;
	public GameObject pixel;
	public GKButton popUpCloseButton;

	public Action onHintTap;

	[HideInInspector]
	public bool isOpen = false;

	#region MonoBehaviour methods
	void OnEnable ()
	{
		EasyTouch.On_SimpleTap += On_Tap;
	}
	
	void OnDisable ()
	{
		EasyTouch.On_SimpleTap -= On_Tap;
	}
	
	void OnDestroy ()
	{
		EasyTouch.On_SimpleTap -= On_Tap;
	}
	#endregion

	private void On_Tap (Gesture gesture)
	{
		// Taps on anything other than pixel are ignored.
		if (gesture.pickObject == pixel)
		{
			if (onHintTap != null)
				onHintTap();

			Hide();
		}
	}

	public void Show ()
	{
		Singleton<iOSBinding>.instance.Log("Hint show");
		isOpen = true;

		ActivateObjects(true);
		FadeToObjects(1, 1);
		
		StartCoroutine(FadeTo(pixel, 0.25f, 1));
		StartCoroutine(AnimateCircles());
	}

	public void Hide ()
	{
		StartCoroutine(FadeTo(pixel, 0, 1));

		// The callback is handed to every hint object's fade, so it can run once per object. With
		// an empty hintObjects array it never runs and isOpen stays true. The first run's
		// StopAllCoroutines also ends the circle loop and any fades still in progress.
		FadeToObjects (0, 1, () =>
		          {
			isOpen = false;
			StopAllCoroutines();

			ActivateObjects(false);
			foreach (GameObject obj in circles)
				obj.SetActive(false);
		});
	}
	
	#region Private methods
	private void ActivateObjects (bool state)
	{
		foreach (GameObject obj in hintObjects)
			obj.SetActive(state);
			
		pixel.SetActive (state);
			
		// The close button is disabled whenever the hint is shown and re-enabled when it is
		// hidden.
		popUpCloseButton.enabled = !state;
	}

	private void FadeToObjects (float alpha, float time, Action onComplete = null)
	{
		foreach (GameObject obj in hintObjects)
			StartCoroutine(FadeTo(obj, alpha, time, onComplete));
	}
	#endregion

	#region Coroutines
	/// <summary>
	/// | Coroutine | Fades object to a certain alpha value.
	/// |target	| GameObject with material that has _TintColor.
	/// |targetAlpha	| Target alpha value.
	/// |time		| Time to fade.
	/// |onComplete| Completion callback
	/// </summary>
	private IEnumerator FadeTo (GameObject target, float targetAlpha, float time, Action onComplete = null)
	{
		// Objects without a renderer or a _TintColor property end at once, and their onComplete is
		// never called.
		if (target.renderer == null || !target.renderer.material.HasProperty("_TintColor"))
			yield break;
	
		Color tempColor = target.renderer.material.GetColor("_TintColor");
		float originAlpha = tempColor.a;
		float originalTime = time;

		// time counts down, so the lerp fraction goes from 1 to 0. For example, with time 1 and
		// 0.25 s elapsed, the fraction 0.75 gives target + 0.75 × (origin − target).
		while (time >= 0) {
			tempColor.a = Mathf.Lerp(targetAlpha, originAlpha, time / originalTime);
			target.renderer.material.SetColor ("_TintColor", tempColor);

			time -= Time.deltaTime;
			yield return null;
		}

		if (onComplete != null)
			onComplete();
	}

	/// <summary>
	/// Loops until StopAllCoroutines. Circle 0 fades in; when that completes it scales to 1.15 and
	/// starts fading out, then resets its scale and deactivates. The loop waits frameDelay, does
	/// the same for circle 1, then waits animDelay. At least two circles are needed.
	/// </summary>
	private IEnumerator AnimateCircles ()
	{
		while (true) {
			//FIRST
			circles[0].SetActive(true);
			// Only the fade-in is awaited; the scale and fade-out run alongside the following
			// delay.
			yield return StartCoroutine(FadeTo(circles[0], 1, fadeInTime, () =>
		    {
				iTween.ScaleTo (circles[0], Vector3.one * 1.15f, scaleUpTime);
				StartCoroutine(FadeTo(circles[0], 0.0f, fadeOutTime, () =>
				{
					circles[0].SetActive(false);
					circles[0].transform.localScale = Vector3.one;
				}));
			}));
			yield return new WaitForSeconds(frameDelay);
			
			//SECOND
			circles[1].SetActive(true);
			yield return StartCoroutine(FadeTo(circles[1], 1, fadeInTime, () =>
			                           {
				iTween.ScaleTo (circles[1], Vector3.one * 1.15f, scaleUpTime);
				StartCoroutine(FadeTo(circles[1], 0.0f, fadeOutTime, () =>
				{
					circles[1].SetActive(false);
					circles[1].transform.localScale = Vector3.one;
				}));
			}));
			yield return new WaitForSeconds(animDelay);
		}
	}
	#endregion
}
