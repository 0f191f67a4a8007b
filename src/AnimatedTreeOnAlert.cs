/*
 * Builds a stack of face sprites under `parent` and animates them: mouth frames cycle while a
 * sound for the current language plays, and eye frames blink on a loop. Awake creates one layer
 * per texture. Eye and mouth frames start hidden, while the default face, container and background
 * start visible, each at its own z offset. SayAnimationStart plays the clip, starts the mouth loop
 * and schedules its stop after the clip length. The loops are started and stopped by method name,
 * and StopAnimations tears everything down.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Анимированное дерево при сообщении
/// </summary>
public class AnimatedTreeOnAlert : MonoBehaviour
{
	/// <summary>
	/// Eye frames are shown one at a time by the blink loop, each as a layer at z -1.0.
	/// </summary>
	public Texture2D[] eyes;
	public Texture2D[] face;
	public Texture2D defaultState;
	public Texture2D faceContainer;
	public Texture2D faceContainerBackground;
	public Vector3 position = new Vector3(0, 0, -0.5f);
	
	protected GKObject[] gkEyes;
	protected GKObject[] gkFace;
	protected GKObject gkDefaultState;
	protected GKObject gkFaceContainer;
	protected GKObject gkFaceContainerBackground;
	
	/// <summary>
	/// Index of the mouth frame to show next. It wraps to 0 after the last frame and is reset to 0
	/// when speech stops, so each talk begins on frame 0.
	/// </summary>
	protected int currentFaceState;
	protected int currentEyeState;
	
	/// <summary>
	/// Seconds between mouth frames; also the delay before the mouth layers are cleared after
	/// speech ends.
	/// </summary>
	public float frameLength;
	public Transform parent;
	
	/// <summary>
	/// Kept so StopAnimations can stop a clip that is still playing.
	/// </summary>
	protected CoreAudio audioClip;

	private void Awake()
	{
		currentFaceState = 0;
		currentFaceState = 0;
		
		gkEyes = new GKObject[eyes.Length];
		gkFace = new GKObject[face.Length];
		
		for (int i = 0; i < eyes.Length; i++)
		{
			gkEyes[i] = getGKObjectFromTexture("eye_"+i, eyes[i]);
			gkEyes[i].transform.localPosition = new Vector3(0, 0, -1.0f);
		}
		
		for (int i = 0; i < face.Length; i++)
		{
			gkFace[i] = getGKObjectFromTexture("face_"+i, face[i]);
			gkFace[i].transform.localPosition = new Vector3(0, 0, -0.8f);
		}
		
		// Opacity 1 here makes the default face, container and background visible from the start.
		gkDefaultState = getGKObjectFromTexture("default", defaultState, 1);
		gkDefaultState.transform.localPosition = new Vector3(0, 0, -0.2f);
		
		gkFaceContainer = getGKObjectFromTexture("container", faceContainer, 1);
		gkFaceContainer.transform.localPosition = new Vector3(0, 0, -1.0f);
		gkFaceContainerBackground = getGKObjectFromTexture("container_bg", faceContainerBackground, 1);
		gkFaceContainerBackground.transform.localPosition = new Vector3(0, 0, 0);
	}
	
	/// <summary>
	/// Every layer starts at the given opacity and the coroutines show or hide the ones in use.
	/// </summary>
	protected GKObject getGKObjectFromTexture(string name, Texture2D texture, int opacity = 0)
	{
		var obj = GameKitChild.CreateMobileDicedObject(parent, name, texture, GameKit.Anchor.CenterCenter, 244, 244);
		obj.transform.localPosition = position;
		obj.transform.localScale = new Vector3(1.0f,1.0f,1.0f);
		obj.gameObject.layer = LayerMask.NameToLayer("GUI");
		obj.opacity = opacity;
		obj.gameObject.SetActive(true);
		
		return obj;
	}
	
	public void SayAnimationStart(string soundPath)
	{
		audioClip = new CoreAudio();
		LanguagesManager langsManager = LanguagesManager.sharedObject();
		// The clip path is the current language folder joined with soundPath.
		audioClip.Load(CustomFunctions.CombinePath(new string[]{langsManager.currentLanguage, soundPath}), gameObject, false);
		
		gkDefaultState.opacity = 0.0f;
		
		if (audioClip != null)
		{
			audioClip.AudioLoop = false;
			audioClip.Play();
			// Started by name because StopCoroutine with a string only stops coroutines that were
			// started with the same string.
			StartCoroutine("sayAnimationStart");
			Invoke("sayAnimationStop", audioClip.AudioLength);
		}
	}
	
	public void EyesAnimationStart()
	{
		StartCoroutine("eyesAnimationStart");
	}
	
	protected void sayAnimationStop()
	{
		gkDefaultState.opacity = 1.0f;
		StopCoroutine("sayAnimationStart");
		// The last mouth frame stays on screen for one more frameLength before every mouth layer
		// is hidden.
		Invoke("setGkFaceOpacity", frameLength);
		currentFaceState = 0;
	}
	
	protected void setGkFaceOpacity()
	{
		for (int i = 0; i < gkFace.Length; i++)
		{
			gkFace[i].opacity = 0.0f;
		}
	}
	
	protected void eyesAnimationStop()
	{
		StopCoroutine("eyesAnimationStart");
		currentEyeState = 0;
		for (int i = 0; i < gkEyes.Length; i++)
		{
			gkEyes[i].opacity = 0.0f;
		}
		currentEyeState = 0;
	}
		
	protected IEnumerator sayAnimationStart()
	{
		while (true)
		{
			for (int i = 0; i < gkFace.Length; i++)
			{
				var obj = gkFace[i];
				// Only the current frame goes to opacity 1 and all others to 0, each through a
				// zero-time tween.
				if (i == currentFaceState)
				{
					Tween.OpacityTo(new object[]{obj, "to", 1, "time", 0});
				}
				else
				{
					Tween.OpacityTo(new object[]{obj, "to", 0, "time", 0});
				}
			}
			
			// With three frames the order is 0, 1, 2, 0, and so on.
			currentFaceState++;
			
			if (currentFaceState >= gkFace.Length)
			{
				currentFaceState = 0;
			}
			
			yield return new WaitForSeconds(frameLength);
		}
	}
	
	protected IEnumerator eyesAnimationStart()
	{
		while (true)
		{
			for (int i = 0; i < gkEyes.Length; i++)
			{
				if (i == currentEyeState)
				{
					gkEyes[i].opacity = 1.0f;
				}
				else 
				{
					gkEyes[i].opacity = 0.0f;
				}
			}
			
			currentEyeState++;
			
			// Trace with three eyes: frames 0, 1 and 2 each show for 0.2 s. After the third, all
			// are hidden and the loop waits 3 s, so a full cycle is about 3.6 s.
			if (currentEyeState >= gkEyes.Length)
			{
				yield return new WaitForSeconds(0.2f);
				
				for (int i = 0; i < gkEyes.Length; i++)
				{
					gkEyes[i].opacity = 0.0f;
				}
				
				currentEyeState = 0;
				
				yield return new WaitForSeconds(3);
				
			}
			else
			{
				yield return new WaitForSeconds(0.2f);
			}
		}
	}
	
	/// <summary>
	/// Stops audio, both loops and any pending Invoke; the face clear that sayAnimationStop
	/// delays is cancelled with them, so the face layers are cleared at once.
	/// </summary>
	public void StopAnimations()
	{
		if (audioClip != null)
		{
			audioClip.Stop();
		}
		sayAnimationStop();
		eyesAnimationStop();
		CancelInvoke();
		setGkFaceOpacity();
	}
}
