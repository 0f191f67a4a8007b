/*
 * Lays out one to three book items for the open books returned by ABTestPushParser. Each item gets
 * a placement and shadow side by book count, then is initialized with its book. OnAwake also fills
 * localized titles and spins the rays. A count outside 1–3 gets no layout or body text. The books
 * list must hold at least as many items as there are books.
 */
using UnityEngine;
using System.Collections.Generic;
using static GameKit;
																				
/// <summary>
/// Position and rotation are applied in Initialize; scale is the pop-in target.
/// </summary>
[System.Serializable]
public class BookPosition
{				
	[SerializeField]
	public Vector3 position;
	[SerializeField]
	public Vector3 rotation;
	[SerializeField]
	public Vector3 scale;
}
		
public class AlertOpenBooks : AlertBase
{
	public GameObject rays;
	public GKObject CloseButton;
	public GKText title;
	public GKText title2;
	public GKText text;	
	
	public BookPosition oneBookPosition = new BookPosition();
	public BookPosition[] twoBooksPositions = new BookPosition[2];
	public BookPosition[] threeBooksPositions = new BookPosition[3];
	
	public List<AlertOpenBookItem> books = new List<AlertOpenBookItem>();
		
	public override void OnAwake()
	{
		base.OnBeforeOpen();
	
		List<BookDescr> openBooks = ABTestPushParser.instance.GetOpenBooks();
		int count = openBooks.Count;
	
		CoreText ct = CoreText.sharedObject();
		title.text = ct.getCurrentLocale("main_alert_open_books_title1");
		title.ForceUpdateMesh();
		title2.text = ct.getCurrentLocale("main_alert_open_books_title2");
		title2.ForceUpdateMesh();
		// In the two- and three-book layouts only the first item casts its shadow to the left.
		if (count == 1)
		{
			text.text = ct.getCurrentLocale("main_alert_open_books_text1");
			books[0].pos = oneBookPosition;
			books[0].isLeftShadow = false;
		}
		else if (count == 2)
		{
			text.text = ct.getCurrentLocale("main_alert_open_books_text2");
			books[0].pos = twoBooksPositions[0];
			books[0].isLeftShadow = true;
			books[1].pos = twoBooksPositions[1];
			books[1].isLeftShadow = false;
		}
		else if (count == 3)
		{
			text.text = ct.getCurrentLocale("main_alert_open_books_text3");
			books[0].pos = threeBooksPositions[0];
			books[0].isLeftShadow = true;
			books[1].pos = threeBooksPositions[1];
			books[1].isLeftShadow = false;
			books[2].pos = threeBooksPositions[2];
			books[2].isLeftShadow = false;
		}
		text.ForceUpdateMesh();
		
		// Items beyond count are left uninitialized.
		for (int i = 0; i < count; ++i)
		{
			//Alert initialization
			books[i].Initialize(openBooks[i]);
		}
		if ( rays != null)
		{
			// The rays spin about z without stopping, with linear easing.
			iTween.RotateBy(rays, iTween.Hash("z", -1, "EaseType", "linear", "delay", 0.0f, "loopType", "loop", "speed", 30f));
		}
	}
}
