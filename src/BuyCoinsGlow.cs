/*
 * Fades a glow in and out behind an icon, starting one second after Start. Show creates the glow
 * as a child object and starts one looping coroutine that chains a fade-in, a fade-out and a
 * pause. Hide stops that coroutine and destroys the glow's game object. The fade coroutines stop
 * on their own as soon as glowObj reads as null.
 */
using UnityEngine;
using System.Collections;

/// <summary>	
/// Shows a pulsing glow around the icon button to invite the player to make a purchase
/// </summary>

public class BuyCoinsGlow : MonoBehaviour
{
	public Texture2D	glow;
	public GKObject		glowObj;
	
	/// <summary>
	/// Kept so Hide can stop the exact looping coroutine that Show started.
	/// </summary>
	IEnumerator			glowCoroutine;
	// Use this for initialization
	void Start ()
	{	
		Invoke("Show", 1.0f);
	}

	/// <summary>
	/// Returns at once if a glow already exists, so repeated calls never stack a second glow or a
	/// second loop.
	/// </summary>
	public void Show()
	{
		if (glowObj != null)
			return;

		glowObj = CreateGlow("coinsGlow", glow);
		glowCoroutine = Glow(6.0f);
		StartCoroutine(glowCoroutine);

		glowObj.gameObject.layer = gameObject.layer;
	}

	public void Hide()
	{
		if (glowObj != null)
		{
			if (glowCoroutine != null)
			{
				StopCoroutine(glowCoroutine);
			}
			Destroy(glowObj.gameObject);
		}
	}

	#region private
	
	/// <summary>
	/// Repeats until stopped. With the 6.0 passed by Show, each cycle is a 3 s fade-in, a 3 s
	/// fade-out and a 3 s pause, so 9 s in all.
	/// </summary>
	IEnumerator Glow(float time)
	{
		while (true)
		{
			yield return StartCoroutine(GlowIn(time / 2));
			yield return StartCoroutine(GlowOut(time / 2));
			yield return new WaitForSeconds(3);
		}
	}
	IEnumerator GlowIn(float time)
	{
		float	_time = 0;
		// Runs one frame past the duration so the last step reaches full opacity. Mathf.Lerp
		// clamps t at 1, so the overshoot does no harm.
		while (_time <= time + Time.deltaTime)
		{
			if (glowObj != null)
			{
				float t = _time / time;
				// Sine easing: the fade is fast at first and slows as it nears the 0.7 peak.
				t = Mathf.Sin(t * Mathf.PI / 2);

				glowObj.opacity = Mathf.Lerp(0, 0.7f, t);
				_time += Time.deltaTime;
			}
			else
				yield break;
			yield return null;
		}
	}
	IEnumerator GlowOut(float time)
	{
		float	_time = 0;
		while (_time <= time + Time.deltaTime)
		{
			if (glowObj != null)
			{
				float t = _time / time;
				t = Mathf.Sin(t * Mathf.PI / 2);


				// Mirrors GlowIn, going from 0.7 down to 0.
				glowObj.opacity = Mathf.Lerp(0.7f, 0, t);
				_time += Time.deltaTime;				
			}
			else
				yield break;
			yield return null;
		}
	}
	GKObject CreateGlow(string name, Texture2D texture)
	{
		GKObject obj = GameKitChild.CreateMobileObject(transform, name, texture, GameKit.Anchor.CenterCenter);
		obj.transform.parent = transform;
		// Centred on this object and pushed 0.05 along local z, so it sits at a different depth
		// from the icon.
		obj.transform.localPosition = Vector3.zero + new Vector3(0, 0, 0.05f);
		return obj;
	}
	#endregion
}
