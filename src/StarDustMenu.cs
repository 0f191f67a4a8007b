/*
 * Holds two inspector-assigned GKObject references; its Awake does nothing.
 */
using UnityEngine;

public class StarDustMenu : MonoBehaviour {
	void Awake()
	{
	}
	
	public GKObject backButton;
	public GKObject loaderPixel;
}
