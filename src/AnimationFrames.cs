/*
 * Plays a keyframe animation: each AnimationFrame has a duration and a set of stored transforms
 * that its objects are tweened to with iTween. Frames play in linear or ping-pong order, with
 * optional looping, a repeat count and follow-up animations in affterAnim that start when repeats
 * run out. Update handles the playStop request flag, applies the current frame and calls
 * changeFrame, which advances curFrame once the frame's timer expires. isBlocked, from the base
 * class, pauses the whole loop.
 */
using UnityEngine;
using System.Collections.Generic;

public class AnimationFrames : EnvironmentBase
{
	public bool isAnimated;
	public enum aType
	{
		liner, ping_pong
	}

	public aType animationType;
	public string AnimationName = string.Empty;
	public bool playStop = true;
	public bool loop = true;
	public List<AnimationFrame> frames = new List<AnimationFrame>();
	public int direction = 1; //! если ПИНГ-ПОНГ то направление равно +-1
	public int curFrame;
	/// <summary>
	/// Extra replays left before affterAnim starts; resetAnimation restores it to the value it had
	/// at Start.
	/// </summary>
	public int repeat;
	/// <summary>
	/// Time.time at which the current frame ends.
	/// </summary>
	private float timer;
	private int startRepeat;
	public List<AnimationFrames> affterAnim = new List<AnimationFrames>();
	
	public string getFullTime()
	{
		float fullTime = 0;
		foreach(AnimationFrame f in frames)
		{
			fullTime += f.time;
		}
		// The turn frame plays once, so ping-pong time is twice the sum minus the last frame: 100,
		// 200, 300 gives 600, or 1200 - 300 = 900.
		if (animationType == aType.ping_pong) fullTime = fullTime * 2 - frames[frames.Count-1].time;
		
		string nameAndTime = AnimationName ;
		if (animationType == aType.ping_pong) nameAndTime += " PingPong";
		
		return fullTime + "ms]";
	}
	void Start()
	{		
		startRepeat = repeat;
		if (playStop) playAnimation();
	}
	
	public void resetAnimation()
	{
		playStop = false;
		isAnimated = false;
		repeat = startRepeat;
		curFrame = 0;
		showFrame();
	}
	
	public void updateCurFrame(int i)
	{
		curFrame = i;
	}
	
	private void changeFrame()
	{
		// Nothing advances until the current frame's duration has elapsed.
		if (Time.time < timer) return;
		
		if (isAnimated) updateCurFrame(curFrame + direction);
		
		if (curFrame >= frames.Count)
		{
			if (animationType == aType.liner && loop)
			{ 
				updateCurFrame(0);
			}
			if (animationType == aType.liner && !loop)
			{
				stopAnimation();
				return;
			}
			if (animationType == aType.ping_pong) 
			{
				direction = -1;
				updateCurFrame(frames.Count-2);
			}
		}
		
		if (curFrame < 0)
		{
			if (animationType == aType.liner && loop && direction == -1)
			{ 
				updateCurFrame(frames.Count-1);
				direction = -1;
			}
			if (animationType == aType.liner && !loop)
			{
				stopAnimation();
				return;
			}
			
			if (animationType == aType.ping_pong && loop)
			{
				// Likewise, the return turn resumes at frame 1, so frame 0 is not shown twice.
				updateCurFrame(1);
				direction = 1;
			}
			if (animationType == aType.ping_pong && !loop)
			{
				direction = 1;
				stopAnimation();
				return;
			}
		}
		// Each tween lasts exactly the frame duration with linear easing, in local space, so
		// objects reach the stored pose just as the frame ends.
		timer = frames[curFrame].time + Time.time;
		foreach(AnimationTransforms obj in frames[curFrame].transforms)
		{
			if (obj.gameObject == null) continue;
			iTween.MoveTo(obj.gameObject,
				iTween.Hash("position", obj.position, "time", frames[curFrame].time, "easetype", "linear", "islocal", true));
			iTween.RotateTo(obj.gameObject, 
				iTween.Hash("rotation", obj.rotation, "time", frames[curFrame].time, "easetype", "linear", "islocal", true));
			iTween.ScaleTo(obj.gameObject,
				iTween.Hash("scale", obj.scale, "time", frames[curFrame].time, "easetype", "linear", "islocal", true));
		}
	}
	
	public void stopAnimation()
	{
		playStop = false;
		isAnimated = false;
		
		if (repeat > 0)
		{
			repeat--;
			// A replay restarts from the last frame when running backwards and from frame 0
			// otherwise.
			if (direction < 0) updateCurFrame(frames.Count-1);
			else updateCurFrame(0);
			playAnimation();
		}
		else
		{
			if (affterAnim.Count < 1) return;
			foreach(AnimationFrames an in affterAnim)
			{
				if (an == null) continue;
				an.resetAnimation();
				an.playAnimation();
			}
		}
	}
	
	public void playAnimation()
	{
		playStop = false;
		isAnimated = true;
		// With fewer than two frames the animation is flagged as running, but the timer is not
		// armed.
		if (frames.Count < 2) return;
		// Sets Unity's global fixed time step, which affects all physics and not just this
		// component.
		Time.fixedDeltaTime = 0.01f;
		timer = frames[curFrame].time + Time.time;
	}
	
	public void showFrame()
	{
		// The clamped index is written back to curFrame, so later code sees a valid frame.
		if (curFrame >= frames.Count) curFrame = frames.Count-1;
		if (frames.Count < 1) return;
		if (curFrame < 0) curFrame = 0;
		frames[curFrame].showFrame();
	}
	
	public void storeTransform()
	{
		if (curFrame >= frames.Count) curFrame = frames.Count-1;
		if (frames.Count < 1) return;
		if (curFrame < 0) curFrame = 0;
		frames[curFrame].StroreTransforms();
	}

	bool isSecond;
	void Update()
	{		
		// Toggled on each call, so the rest of Update runs only on every second frame.
		isSecond = !isSecond;
		if (isSecond) return;
		
		if (isBlocked) return;
		if (frames.Count < 1) return;
		// playStop works as a one-shot request: it stops a running animation and starts one that
		// is idle. stopAnimation clears the flag, so the next line does not also fire.
		if (isAnimated && playStop) stopAnimation();
		if (playStop) playAnimation();
		if (!isAnimated) return;
		showFrame();
		changeFrame();
	}	
	
	public void DuplicateFrame(int frameNum, int framePos)
	{
		// The copy gets new arrays that hold the same elements as the source frame. framePos must
		// be between 0 and frames.Count.
		AnimationFrame newFrame = new AnimationFrame();
	
		List<GameObject> list_on = new List<GameObject>();
		foreach(GameObject go in frames[frameNum].on)
		{
			list_on.Add(go);
		}
		
		List<GameObject> list_off = new List<GameObject>();
		foreach(GameObject go in frames[frameNum].off)
		{
			list_off.Add(go);
		}

		List<AnimationTransforms> list_trans = new List<AnimationTransforms>();
		foreach(AnimationTransforms go in frames[frameNum].transforms)
		{
			list_trans.Add(go);
		}

		newFrame.on = list_on.ToArray();
		newFrame.off = list_off.ToArray();
		newFrame.transforms = list_trans.ToArray();
		newFrame.time = frames[frameNum].time;
		
		frames.Insert(framePos, newFrame);
	}
}
