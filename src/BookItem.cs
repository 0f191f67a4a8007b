/*
 * Serializable store entry for a book. bookId reads and writes the Apple product id on the iPhone
 * player and the Android id on every other platform.
 */
using System;
using UnityEngine;

[Serializable]
public class BookItem
{
	public GameObject booksContainer;
	
	public string sceneName;
	public string url;
	
	[HideInInspector]
	public string bookId
	{
		get
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer) 
			{
				return productId.appleId;
			}
			else
			{
				return productId.androidId;
			}
		}
		
		set
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer) 
			{
				productId.appleId = value;
			}
			else
			{
				productId.androidId = value;
			}
		}
	}
	
	public BookIcon Icon;
	
	public ProductIdentifier productId;
	
	/// <summary>
	/// Plain flag; its value is set outside this class.
	/// </summary>
	public bool isFullVersion;
}
