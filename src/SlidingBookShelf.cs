/*
 * Drives a slide-in book shelf that sits off the right edge of the screen and moves between
 * hidden, closed (only the handle shows), and open positions. Start builds the position set from
 * the screen width, then fills the containers with one item per enabled book. EasyTouch drags and
 * taps on the handle move the shelf, while a full-screen pixel overlay dims in step with how far
 * it is open. Each open, close or hide sets currentState to INPROGRESS and only sets the final
 * state after a fixed one-second wait. A blink coroutine nudges the closed shelf as a hint until
 * the first open stores a preference key.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using SynoTo;
using ParentControl;


public class SlidingBookShelf : MonoBehaviour
{
	float shelfWidth = 11.16f;
	float shelfHeight = 8.06f;
	float handleWidth = 0.625f;

	public GameObject handle;
	public GKObject pixel;
	public GameObject[] bookContainers;

	List<BookDescr> books = new List<BookDescr>();

	[HideInInspector]
	public ShelfState currentState = ShelfState.HIDED;
	public bool breakBlink;

	[HideInInspector]
	public Action OnOpen;
	[HideInInspector]
	public Action OnClose;

	IEnumerator blinkCoroutine;

	Transform trans;

	Vector3 closedLocalPosition;
	Vector3 openLocalPosition;
	Vector3 hidenLocalPosition;

	Vector3 closedWorldPosition;
	Vector3 openWorldPosition;
	Vector3 hidenWorldPosition;

	Vector3 offset;

	/// <summary>
	/// Subscribing here and unsubscribing in OnDisable keeps input handlers live only while the
	/// component is enabled.
	/// </summary>
	void OnEnable()
	{
		EasyTouch.On_Drag += OnDrag;
		EasyTouch.On_DragStart += OnDragStart;
		EasyTouch.On_DragEnd += OnDragEnd;
		EasyTouch.On_SimpleTap += OnSimpleTap;

		pixel.onTap += OnPixelTap;
	}

	void OnDisable()
	{
		EasyTouch.On_Drag -= OnDrag;
		EasyTouch.On_DragStart -= OnDragStart;
		EasyTouch.On_DragEnd -= OnDragEnd;
		EasyTouch.On_SimpleTap -= OnSimpleTap;

		pixel.onTap -= OnPixelTap;
	}

	void OnDestroy()
	{
		//unregister interface
		EasyTouch.On_Drag -= OnDrag;
		EasyTouch.On_DragStart -= OnDragStart;
		EasyTouch.On_DragEnd -= OnDragEnd;
		EasyTouch.On_SimpleTap -= OnSimpleTap;

		pixel.onTap -= OnPixelTap;
	}

	void Start()
	{
		blinkCoroutine = Blink();

		trans = gameObject.transform;

		pixel.opacity = 0;
		pixel.gameObject.SetActive(true);

		// The book loop below stops at whichever is shorter, the books or the containers, so extra
		// books get no slot.
		books = BooksManager.instance.GetEnabledBooks();

		// With a screen width of 20: closed x = 10 + 5.58 - 0.625 = 14.955, leaving the handle on
		// screen; open x = 10 - 3.5154 = 6.4846; hidden x = 15.58.
		closedLocalPosition = new Vector3(ScreenAdaptorCamera.ScreenWidth / 2f + shelfWidth / 2f - handleWidth, trans.GetLocalPositionY(), trans.GetLocalPositionZ());
		openLocalPosition = new Vector3(ScreenAdaptorCamera.ScreenWidth / 2f - shelfWidth * 0.63f / 2f, trans.GetLocalPositionY(), trans.GetLocalPositionZ());
		hidenLocalPosition = new Vector3(ScreenAdaptorCamera.ScreenWidth / 2f + shelfWidth / 2f, trans.GetLocalPositionY(), trans.GetLocalPositionZ());

		trans.localPosition = hidenLocalPosition;

		// World copies are needed because drag input and iTween stop checks compare against
		// trans.position, while tweens target local positions.
		closedWorldPosition = trans.parent.TransformPoint(closedLocalPosition);
		openWorldPosition = trans.parent.TransformPoint(openLocalPosition);
		hidenWorldPosition = trans.parent.TransformPoint(hidenLocalPosition);

		for (int i = 0; i < books.Count && i < bookContainers.Length; i++)
		{
			GameObject bookObj = new GameObject("Book" + i);
			bookObj.transform.parent = bookContainers[i].transform;
			bookObj.transform.localPosition = Vector3.zero;

			SlidingBookShelfItem item = bookObj.AddComponent<SlidingBookShelfItem>();
			item.Initialize(books[i]);
			item.OnPressed += OnItemPressed;
		}

		currentState = ShelfState.HIDED;

		// The key is written by OpenShelf, so the hint only runs until the user has opened the
		// shelf once.
		if (!BookStorePrefs.instance.HasKey("blinkCoroutine"))
			StartCoroutine(blinkCoroutine);
	}
	
	void OnDrag(Gesture gesture)
	{
		if (gesture.pickObject == handle && gesture.fingerIndex == 0)
		{
			iOSBinding.instance.Log("OnDrag");

			Vector3 touchPos = gesture.GetTouchToWordlPoint(trans.GetPositionZ());

			// Adding the offset captured in OnDragStart keeps the handle under the same point of
			// the finger instead of jumping.
			trans.position = new Vector3(touchPos.x + offset.x, trans.GetPositionY(), trans.GetPositionZ());

			// x is clamped to the range from open minus 0.5 to closed; clamped frames return
			// before the overlay opacity is updated.
			if (trans.GetPositionX() < openWorldPosition.x - 0.5f)
			{
				trans.SetPositionX(openWorldPosition.x - 0.5f);
				iOSBinding.instance.Log("OnDrag left return");
				return;
			}
			else if (trans.GetPositionX() > closedWorldPosition.x)
			{
				trans.SetPositionX(closedWorldPosition.x);
				iOSBinding.instance.Log("OnDrag right return");
				return;
			}

			pixel.gameObject.SetActive(true);
			// Opacity is 0 at the closed x and 1 at the open x, so the dimming follows the shelf.
			pixel.opacity = Mathf.InverseLerp(closedWorldPosition.x, openWorldPosition.x, trans.GetPositionX());
		}
	}

	void OnDragStart(Gesture gesture)
	{
		if (gesture.pickObject == handle && gesture.fingerIndex == 0)
		{
			iOSBinding.instance.Log("OnDragStart");

			// Stopping running tweens lets a drag take over mid-animation without fighting iTween.
			iTween.Stop(gameObject);

			Vector3 touchPos = gesture.GetTouchToWordlPoint(trans.GetPositionZ());

			offset = trans.position - touchPos;

			// Marks the user as having interacted, so Blink stops nudging the shelf.
			breakBlink = true;
		}
	}

	void OnDragEnd(Gesture gesture)
	{
		if (gesture.pickObject == handle && gesture.fingerIndex == 0)
		{
			// Releasing the shelf past the open position snaps it back closed. Otherwise the state
			// toggles, and an INPROGRESS or HIDED state does nothing.
			if (trans.GetPositionX() < openWorldPosition.x)
			{
				CloseShelf();
			}
			else if (currentState == ShelfState.OPEN)
			{
				CloseShelf();
			}
			else if (currentState == ShelfState.CLOSED)
			{
				OpenShelf();
			}
		}
	}

	void OnSimpleTap(Gesture gesture)
	{
		if (gesture.pickObject == handle)
		{
			iOSBinding.instance.Log("OnSimpleTap");

			if (currentState == ShelfState.CLOSED)
			{
				pixel.opacity = 0;
				OpenShelf();
			}
			else if (currentState == ShelfState.OPEN)
				CloseShelf();
		}
	}

	void SetPixelOn()
	{
		pixel.gameObject.SetActive(true);
		Tween.OpacityTo(new object[] 
		                { 
			pixel, 
			"to", 
			1, 
			"time", 
			1f 
		});
	}

	void SetPixelOff()
	{
		pixel.gameObject.SetActive(true);
		Tween.OpacityTo(new object[] 
		                { 
			pixel, 
			"to", 
			0, 
			"time", 
			1f,  
			"oncomplete", 
			new TweenCallback(delegate() 
			{ 
					pixel.gameObject.SetActive(false); 
			}) 
		});
	}

	public void OpenShelf()
	{
		currentState = ShelfState.INPROGRESS;

		StartCoroutine(ExecuteAndWait(delegate
		{
			// Time scales with the remaining distance: from closed this gives 1 × 0.5 = 0.5 s, and
			// from already open it gives 0 s.
			float t = Mathf.InverseLerp(openWorldPosition.x, closedWorldPosition.x, trans.GetPositionX()) * 0.5f;
			iTween.MoveTo(gameObject, iTween.Hash("position", openLocalPosition, "islocal", true, "time", t, "easetype", iTween.EaseType.linear));
			SetPixelOn();
			StopCoroutine(blinkCoroutine);

			// Persisting the key keeps the blink hint from starting in later sessions.
			BookStorePrefs.instance.SetInt("blinkCoroutine", 1);
			BookStorePrefs.instance.Save();
		}, 
		                          1, delegate
		{
			currentState = ShelfState.OPEN;
			if (OnOpen != null)
			{
				OnOpen();
			}
		}));
	}

	public void CloseShelf()
	{
		currentState = ShelfState.INPROGRESS;

		StartCoroutine(ExecuteAndWait(delegate
		                              {
			// From fully open t is 1 s and from closed t is 0, so closing from a half-dragged
			// shelf is quicker.
			float t = Mathf.InverseLerp(closedWorldPosition.x, openWorldPosition.x, trans.GetPositionX());
			iTween.MoveTo(gameObject, iTween.Hash("position", closedLocalPosition, "islocal", true, "time", t, "easetype", iTween.EaseType.easeOutBounce));
			SetPixelOff();
		}, 
		                          1, delegate
		{
			currentState = ShelfState.CLOSED;
			if (OnClose != null)
			{
				OnClose();
			}
		}));
	}

	public void HideShelf()
	{
		currentState = ShelfState.INPROGRESS;

		StartCoroutine(ExecuteAndWait(delegate
		                              {
			iTween.MoveTo(gameObject, iTween.Hash("position", hidenLocalPosition, "islocal", true, "time", 1f, "easetype", iTween.EaseType.linear));
			SetPixelOff();
		}, 
		                          1, delegate
		                          {
			currentState = ShelfState.HIDED;
			if (OnClose != null)
			{
				OnClose();
			}
		}));
	}

	void OnPixelTap(GKBase self, int tapCount)
	{
		if (currentState == ShelfState.OPEN)
		{
			CloseShelf();
		}
	}

	/// <summary>
	/// The current menu type picks the parent-control environment; any unlisted type falls back to
	/// BOOKSTORE.
	/// </summary>
	private void OnItemPressed(BookDescr book)
	{
		var type = BooksManager.instance.menuType;
		EnvironmentType envType;
		switch (type)
		{
			case BookDescr.MenuType.RussianMenu:
				envType = EnvironmentType.RUSSIAN;
				break;
			case BookDescr.MenuType.EuroMenu:
				envType = EnvironmentType.EURO;
				break;
			default:
				envType = EnvironmentType.BOOKSTORE;
				break;
		}

		// The book URL opens only from the success callback; the second callback is empty, so
		// cancelling does nothing.
		ParentControlManager.instance.ShowParentControl(envType, delegate
		                                                {
			Application.OpenURL(book.standAloneUrl);
		},
		                                    delegate
		                                    {
		},
		                                                false);
	}

	/// <summary>
	/// Runs action at once, then calls onComplete after time seconds, whether or not the tweens
	/// started by action have finished.
	/// </summary>
	IEnumerator ExecuteAndWait(Action action, float time, Action onComplete = null)
	{
		if (action != null)
			action();

		yield return new WaitForSeconds(time);

		if (onComplete != null)
			onComplete();
	}

	/// <summary>
	/// Pausing saves the current breakBlink and resumes by restoring it, so a pause does not erase
	/// an earlier user interaction.
	/// </summary>
	public void setPauseBlink(bool value)
	{
		if (value)
		{
			prevBlinkState = breakBlink;
			breakBlink = value;
		}
		else
		{
			breakBlink = prevBlinkState;
		}
	}

	bool prevBlinkState;

	IEnumerator Blink()
	{
		while (true)
		{
			yield return new WaitForSeconds(10f);

			if (currentState != ShelfState.CLOSED || breakBlink)
				yield return null;
			else
			{
				float alpha = 0.19f;
				// Moves 19% of the way from closed toward open, for example 0.19 × 6.4846 + 0.81 ×
				// 14.955 ≈ 13.35 with the sample widths.
				Vector3 newPos = openLocalPosition * alpha + closedLocalPosition * (1f - alpha);
				iTween.MoveTo(gameObject, iTween.Hash("position", newPos, "islocal", true, "time", 0.5f, "easetype", iTween.EaseType.linear));
				yield return new WaitForSeconds(0.5f);
				// Springs back only if still closed or blinking was paused meanwhile, so an open
				// started during the nudge is not undone.
				if (currentState == ShelfState.CLOSED || breakBlink)
					iTween.MoveTo(gameObject, iTween.Hash("position", closedLocalPosition, "islocal", true, "time", 1f, "easetype", iTween.EaseType.easeOutBounce));
			}
		}
	}
}
