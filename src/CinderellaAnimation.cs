/*
 * Flip-book animation over GameObjects: one keyframe is active at a time, with optional idle-state
 * objects and a separate smile object. Animate plays the keyframes once and returns to the chosen
 * idle state. AnimateForATime cycles them for a given time, or without end when the time is not
 * positive. isAnimating and the playback counter let a later call end an earlier timed run, which
 * then exits without hiding frames.
 */
using System;
using UnityEngine;
using System.Collections;

[Serializable]
public class CinderellaAnimation
{
  
	public GameObject smileFrame;
	
	[SerializeField] public GameObject[] idleStates;
	[SerializeField] public GameObject[] keyframes;

	/// <summary>
	/// When true, each full cycle ends with the frame hidden for one more frameDelay before
	/// animationDelay starts.
	/// </summary>
	[SerializeField] public bool isDefaultExist;

	[SerializeField] public float frameDelay = 0;
  [SerializeField] public float animationDelay = 0;
	
	/// <summary>
	/// Index of the shown keyframe in AnimateForATime; totalFramesCount is the keyframe count taken
	/// in Reset.
	/// </summary>
	private int startFrame = 0;
  private GameObject lastkeyframe;
	
	private int totalFramesCount = 0;
	private int idleFrameIndex = 0;
	/// <summary>
	/// Bumped by each AnimateForATime start; a timed loop stops once its own number is no longer
	/// the latest.
	/// </summary>
	private int playback = 0;
	
	/// <summary>
	/// Time.time when Animate last finished, 0 while it runs.
	/// </summary>
	[HideInInspector]public float timeAfterAnimationPlayed = 0;
	[HideInInspector]public bool isAnimating = false;
	
	#region State Setters
	
	public void Hide()
	{
		foreach (GameObject k in keyframes)
			k.SetActive(false);
		
    if (smileFrame != null)
      smileFrame.SetActive(false);
	}
	
	/// <summary>
	/// Shows only idleStates[idleIndex]; an index outside the array hides every idle state.
	/// </summary>
	public void SetIdle(int idleIndex)
	{
		idleFrameIndex = idleIndex;
		foreach (GameObject k in keyframes)
			k.SetActive(false);
		
		for (int i = 0; i < idleStates.Length; ++ i) {
			if (i == idleFrameIndex) {
				idleStates[i].SetActive(true);
			} else {
				idleStates[i].SetActive(false);
			}
		}
	}

	/// <summary>
	/// Needs at least one keyframe: hides them all, counts them and shows frame 0.
	/// </summary>
	private void Reset()
	{
		startFrame = 0;
		totalFramesCount = 0;
    
		foreach (GameObject k in keyframes) {
			k.SetActive(false);
			totalFramesCount++;
		}
    
    if (smileFrame != null)
      smileFrame.SetActive(false);
    
		keyframes[startFrame].SetActive(true);
    lastkeyframe = keyframes[startFrame];
	}
  
  public void HideSmile() {
    if (smileFrame != null)
      smileFrame.SetActive (false);
  }
  
  public IEnumerator ShowHideSmile (float time) {

    if (smileFrame != null) {
      smileFrame.SetActive (true);
    }
    
    while (time > 0) {
      time -= Time.deltaTime;
      yield return null;
    }
    
    if (smileFrame != null) {
      smileFrame.SetActive (false);
    }
  }
  
  #endregion
  
	public void Init(GameObject[] frames, float frameDelay){
		keyframes = frames;
		this.frameDelay = frameDelay;
		
		Reset();
	}
  
	/// <summary>
	/// Clearing isAnimating stops a running Animate or timed run at its next check and lets the
	/// next call start instead of toggling.
	/// </summary>
	public void ResetAnimation(){
    Reset();
    isAnimating = false;
  }
  
  public void ResetAnimate(){
    SetIdle(idleFrameIndex);
    
    foreach (GameObject k in keyframes)
      k.SetActive(false);
    
    isAnimating = false;
  }

  /// <summary>
  /// A call while already animating only clears isAnimating, ending the running pass at its next
  /// step. Otherwise each frame shows for frameDelay, so three frames at 0.1 s return to idle after
  /// about 0.3 s.
  /// </summary>
  public IEnumerator Animate()
	{
		if (isAnimating == false) {
			timeAfterAnimationPlayed = 0;
			
			isAnimating = true;
			
			int currentFrame = 0;
			int lastFrame = 0;
			
			// hide idle frames
			for (int i = 0; i < idleStates.Length; ++ i) {
				idleStates[i].SetActive(false);
			}
			
			while (isAnimating) {
				keyframes[lastFrame].SetActive(false);
				if (currentFrame >= keyframes.Length) {
					SetIdle(idleFrameIndex);
					isAnimating = false;
					
					timeAfterAnimationPlayed = Time.time;
					
					yield break;
				}
				
				keyframes[currentFrame].SetActive(true);
				
				lastFrame = currentFrame;
				currentFrame++;
				
				yield return new WaitForSeconds(frameDelay);
			}
		} else {
			isAnimating = false;
		}
	}
	
	/// <summary>
	/// Each step charges frameDelay plus frame time against the budget, and each wrap to frame 0
	/// also charges the blank frame and animationDelay, so the loop ends after roughly time
	/// seconds.
	/// </summary>
	public IEnumerator AnimateForATime(float time) {
		
		if (!isAnimating) {
			
			Reset();
			
			isAnimating = true;
			int thisPlayback = ++playback;
			
			if (time > 0) {
				while (time > 0 && isAnimating && thisPlayback == playback) {
					
					time -= Time.deltaTime;
					
					startFrame += 1;
					if (startFrame >= totalFramesCount) {
						startFrame = 0;
					}
					
					lastkeyframe.SetActive(false);
					keyframes[startFrame].SetActive(true);
					lastkeyframe = keyframes[startFrame];
					
		      time -= frameDelay;
		    	yield return new WaitForSeconds(frameDelay);
          
          time -= Time.deltaTime;
					
					if (startFrame == 0) {
						if (isDefaultExist == true) {
							lastkeyframe.SetActive(false);
							time -= frameDelay;
							yield return new WaitForSeconds(frameDelay);
							time -= Time.deltaTime;
						}

						time -= animationDelay;
						yield return new WaitForSeconds(animationDelay);
            
            time -= Time.deltaTime;
					}
				}
				
				// A newer playback owns the frames now, so this one leaves them as they are.
				if (thisPlayback != playback) yield break;
				Hide();
				isAnimating = false;
				
				yield break;
			} else {
				// This loop checks neither isAnimating nor playback, so only stopping the
				// coroutine ends it.
				while (true) {
					startFrame += 1;
					if (startFrame >= totalFramesCount) {
						startFrame = 0;
					}
					
					lastkeyframe.SetActive(false);
					keyframes[startFrame].SetActive(true);

					lastkeyframe = keyframes[startFrame];
					
		    	yield return new WaitForSeconds(frameDelay);
					
					if (startFrame == 0) {
						if (isDefaultExist == true) {
							lastkeyframe.SetActive(false);
							yield return new WaitForSeconds(frameDelay);
						}
            
            if (animationDelay > 0){
						  yield return new WaitForSeconds(animationDelay);
            }
					}
				}
			}
		} else {
			// A call during a run only clears isAnimating, so a timed run stops at its next check.
			isAnimating = false;
		}
		
		yield break;
	}
}
