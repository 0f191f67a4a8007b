/*
 * Pairs a language with an iPad object and an iPhone object; BookShelf declares no members.
 */
using UnityEngine;

[System.Serializable]
public class ShelfLocation
{
	[SerializeField] public string language;
	[SerializeField] public GameObject iPad;
	[SerializeField] public GameObject iPhone;
}

public class BookShelf : MonoBehaviour {
}
