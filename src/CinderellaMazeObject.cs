/*
 * Animates a maze object in and out: it starts at zero scale, grows back to its recorded scale
 * while the _TintColor alpha of it and its descendants fades in, and reverses both to hide. Show,
 * Hide and HideWithBlood store the duration in the shared animationTime field, then trigger
 * ScaleUp or ScaleDown by name after 0.1 seconds, so the coroutines use whichever duration was set
 * last. Particle prefabs are spawned as children and passed through SetRecursive for layer and
 * render queue.
 */
using UnityEngine;
using System.Collections;
using System;

public class CinderellaMazeObject : MonoBehaviour {
	public GameObject particleEffect;
	public GameObject bloodEffect;
	/// <summary>
	/// Particles from Show, kept so SelfDestroy can remove them; particles from the hide and blood
	/// methods are not tracked.
	/// </summary>
	GameObject particleObject;
	Transform trans;
	Vector3 initialScale;
	public int renderOrder = 5000;
	/// <summary>
	/// Seconds read by ScaleUp and ScaleDown when their delayed Invoke fires; each Show or Hide
	/// call overwrites it.
	/// </summary>
	float animationTime = 0.3f;

	void Awake() {
		trans = this.gameObject.transform;
		initialScale = trans.localScale;
		// Starts collapsed, so the object stays invisible until Show's ScaleUp grows it back to
		// initialScale.
		trans.localScale = new Vector3(0, 0, 0);
	}

	void ScaleUp() {
		StartCoroutine( Scale(animationTime, this.gameObject, initialScale) );
		StartCoroutine( FadeTo(this.gameObject, 1.0f, animationTime) );
		StartCoroutine( RecursiveFadeTo(trans, 1.0f, animationTime) );
	}

	/// <summary>
	/// Shrinks the object to zero scale as it fades out, so it is hidden even without a _TintColor.
	/// </summary>
	void ScaleDown() {
		StartCoroutine( Scale(animationTime, this.gameObject, new Vector3(0, 0, 0)) );
		StartCoroutine( FadeTo(this.gameObject, 0.0f, animationTime) );
		StartCoroutine( RecursiveFadeTo(trans, 0.0f, animationTime) );
	}

	public void Show(float time = 0.3f) {
		animationTime = time;
		Invoke("ScaleUp", 0.1f);
		particleObject = (GameObject)Instantiate(particleEffect, trans.position, trans.rotation);
		particleObject.transform.parent = trans;
		SetRecursive(particleObject.transform, renderOrder);
	}

	public void PlayBloodParticles() {
		GameObject particles = (GameObject)Instantiate(bloodEffect, trans.position, trans.rotation);
		particles.transform.parent = trans;
		SetRecursive(particles.transform, renderOrder);
	}

	public void HideWithBlood(float time = 0.3f) {
		animationTime = time;
		Invoke("ScaleDown", 0.1f);

		// Particles spawn only for durations of at least 0.1 seconds; shorter hides just shrink
		// and fade.
		if (time >= 0.1f) {
			GameObject particles = (GameObject)Instantiate(bloodEffect, trans.position, trans.rotation);
			particles.transform.parent = trans;
			SetRecursive(particles.transform, renderOrder);
		}
	}

	public void Hide(float time = 0.3f) {
		animationTime = time;
		Invoke("ScaleDown", 0.1f);

		if (time >= 0.1f) {
			GameObject particles = (GameObject)Instantiate(particleEffect, trans.position, trans.rotation);
			particles.transform.parent = trans;
			SetRecursive(particles.transform, renderOrder);
		}
	}

	public void SelfDestroy() {
		// Destroys the particle object from Show, then this component rather than its GameObject.
		DestroyImmediate(particleObject);
		DestroyImmediate(this);
	}

	/// <summary>
	/// Visits every descendant of trans, not trans itself, putting each on the GUI layer and
	/// setting the render queue of any ParticleSystem material. The value drops by one per level:
	/// with renderOrder 5000, children get 5000 and grandchildren 4999.
	/// </summary>
	public void SetRecursive(Transform trans, int val) {
		int count = trans.childCount;
		ParticleSystem parSys = null;

		if (count > 0) {
			for (int i = 0; i < count; i++) {
				Transform tempTrans = trans.GetChild(i);
				tempTrans.gameObject.layer = LayerMask.NameToLayer("GUI");
				SetRecursive(tempTrans, val - 1);

				parSys = tempTrans.GetComponent<ParticleSystem>();
				if (parSys != null) {
					parSys.renderer.material.renderQueue = val;
				}
			}
		}
	}

	IEnumerator Scale(float time, GameObject player, Vector3 targetScale) {
		Vector3 originalScale = player.transform.localScale;
		float originalTime = time;

		while( time > 0 ) {
			time -= Time.deltaTime;
			// The weight time/originalTime falls from 1 to 0; the last frame drives time below
			// zero, which Lerp clamps, so the scale ends exactly at targetScale. A time of 0 skips
			// the loop and leaves the scale unchanged.
			player.transform.localScale = Vector3.Lerp(targetScale, originalScale, (time) / originalTime);
			yield return null;
		}
	}

	IEnumerator FadeTo(GameObject target, float targetAlpha, float time, System.Action onComplete = null) {
		if( target.renderer == null || !target.renderer.material.HasProperty("_TintColor") ) yield break;

		Color tempColor = target.renderer.material.GetColor("_TintColor");
		float originAlpha = tempColor.a;
		float originalTime = time;

		while( time >= 0 ) {
			tempColor.a = Mathf.Lerp(targetAlpha, originAlpha, time / originalTime);
			target.renderer.material.SetColor("_TintColor", tempColor);
			time -= Time.deltaTime;
			yield return null;
		}

		// onComplete runs before the final set, which snaps alpha to targetAlpha because the last
		// loop pass can stop short of it.
		if(onComplete != null) onComplete.Invoke();

		tempColor.a = targetAlpha;
		target.renderer.material.SetColor("_TintColor", tempColor);
	}

	IEnumerator RecursiveFadeTo(Transform trans, float targetAlpha, float time, System.Action onComplete = null) {
		// Descent stops at objects named MazeObjects or Players: the parent's FadeTo still fades
		// such an object, but its children are skipped.
		if(trans.gameObject.name == "MazeObjects" || trans.gameObject.name == "Players") yield break;

		int childCount = trans.childCount;

		if (childCount > 0) {
			for(int i = 0; i < childCount; i++) {
				Transform childTrans = trans.GetChild(i);
				StartCoroutine( FadeTo(childTrans.gameObject, targetAlpha, time, null) );
				StartCoroutine( RecursiveFadeTo(childTrans, targetAlpha, time, null) );
			}
		}

		// Waits out the duration before onComplete, without waiting for the child coroutines.
		while( (time -= Time.deltaTime) >= 0 ) {
			yield return null;
		}

		if(onComplete != null) onComplete.Invoke();
	}
}
