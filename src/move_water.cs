/*
 * Scrolls each water material's texture offset every frame. Each entry gets its own random speed
 * and wave phase.
 */
using UnityEngine;

public class move_water : MonoBehaviour {
	
	public GameObject[] water_cover;
	private System.Collections.Generic.List<int> waterRandom;
	
	void Start () 
	{
		waterRandom = new System.Collections.Generic.List<int>();
		for(int i = 0; i < water_cover.Length; i++)
		{
			// The integer Range excludes its upper bound, so each value is 3, 4, 5 or 6.
			waterRandom.Add(Random.Range(3,7));
		}
	}
	
	void Update () 
	{
		for(int i = 0; i < water_cover.Length; i++)
		{
			// Example for 4: x advances by 1/4 + 0.0008 = 0.2508 per frame, and y sways by sin(t +
			// 4)/7000, so each surface is phase-shifted by its value.
			water_cover[i].renderer.material.mainTextureOffset += new Vector2(1f/waterRandom[i] + 0.0008f,Mathf.Sin(Time.time + waterRandom[i])/7000);
		}
	}
}
