// Stand-in for NGUI's tweeners (UITweener, TweenAlpha, TweenPosition, TweenScale): Begin puts (or reuses) the tweener on the object, which then
// runs over simulated time (Time.deltaTime) after its delay and, at the end, disables itself and runs onFinished.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Method
	{
		Linear,
		EaseIn,
	}

	public Method method = Method.Linear;
	public float delay = 0f;
	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();
	float mElapsed;

	protected abstract void Sample(float factor);

	void Update()
	{
		mElapsed += Time.deltaTime;
		if (mElapsed < delay) return;
		float t = duration > 0f ? Mathf.Clamp01((mElapsed - delay) / duration) : 1f;
		Sample(method == Method.EaseIn ? 1f - Mathf.Cos(t * Mathf.PI * 0.5f) : t);
		if (t < 1f) return;
		// Disabled before the callbacks, so one of them may Begin this tweener again.
		enabled = false;
		EventDelegate.Execute(onFinished);
	}

	public void SetOnFinished(EventDelegate del)
	{
		EventDelegate.Set(onFinished, del);
	}

	public void RemoveOnFinished(EventDelegate del)
	{
		onFinished.Remove(del);
	}

	protected static T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T comp = go.GetComponent<T>();
		if (comp == null) comp = go.AddComponent<T>();
		comp.duration = duration;
		comp.mElapsed = 0f;
		comp.enabled = true;
		return comp;
	}
}

// Fades the object's widget (or, without one, its renderer's material colour).
public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	float alpha
	{
		get
		{
			UIRect rect = GetComponent<UIRect>();
			if (rect != null) return rect.alpha;
			return renderer != null && renderer.material != null ? renderer.material.color.a : 1f;
		}
		set
		{
			UIRect rect = GetComponent<UIRect>();
			if (rect != null)
			{
				rect.alpha = value;
			}
			else if (renderer != null && renderer.material != null)
			{
				Color c = renderer.material.color;
				c.a = value;
				renderer.material.color = c;
			}
		}
	}

	protected override void Sample(float factor)
	{
		alpha = Mathf.Lerp(from, to, factor);
	}

	public static TweenAlpha Begin(GameObject go, float duration, float alpha)
	{
		TweenAlpha comp = Begin<TweenAlpha>(go, duration);
		comp.from = comp.alpha;
		comp.to = alpha;
		return comp;
	}
}

public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;

	protected override void Sample(float factor)
	{
		transform.localPosition = Vector3.Lerp(from, to, factor);
	}

	public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
	{
		TweenPosition comp = Begin<TweenPosition>(go, duration);
		comp.from = go.transform.localPosition;
		comp.to = pos;
		return comp;
	}
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	protected override void Sample(float factor)
	{
		transform.localScale = Vector3.Lerp(from, to, factor);
	}

	public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
	{
		TweenScale comp = Begin<TweenScale>(go, duration);
		comp.from = go.transform.localScale;
		comp.to = scale;
		return comp;
	}
}
