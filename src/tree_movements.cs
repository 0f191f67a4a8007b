/*
 * Animates a tree scene each frame: leaves, branches, a lamp with its light and halo, and a group
 * of fireflies. Start fills a per-leaf phase list and stores the halo's scale. sveltyachokInit
 * then records each firefly's start position, a random offset and a direction. One sine of time
 * drives the lamp, the light and the halo together. Each firefly orbits its start point at a speed
 * set by its own random values.
 */
using UnityEngine;

public class tree_movements : MonoBehaviour
{
	
	public GameObject[] leaves;
	private System.Collections.Generic.List<int> leavesRand;
	public GameObject[] frontLeaves;
	
	public GameObject[] barnches;
	
	public GameObject fonar;
	public GameObject oreol;
	public GameObject fLight;
	private Vector3 oreolScale;
	
	public GKObject[] svetlyachyki;
	private System.Collections.Generic.List<Vector3> sPos;
	private System.Collections.Generic.List<Vector3> sRand;
	private System.Collections.Generic.List<Vector3> sDir;
	
	void Start ()
	{
		leavesRand = new System.Collections.Generic.List<int>();
		
		leavesRand = new System.Collections.Generic.List<int>();
		// One entry for each index of the longer array, because leaves and frontLeaves both read
		// leavesRand by the same index.
		for(int i = 0; i < Mathf.Max(leaves.Length, frontLeaves.Length); i++)
		{
			leavesRand.Add(Random.Range(0,0));
		}
		// The halo pulses around this stored base scale rather than around its current, changing
		// scale.
		oreolScale = oreol.transform.localScale;
		sveltyachokInit();
	}
	
	void sveltyachokInit()
	{
		sPos  = new System.Collections.Generic.List<Vector3>();
		sRand = new System.Collections.Generic.List<Vector3>();
		sDir  = new System.Collections.Generic.List<Vector3>();
		
		for(int i = 0; i < svetlyachyki.Length; i++)
		{
			sPos.Add(svetlyachyki[i].gameObject.transform.position);
			
			// The integer Range(4, 9) yields 4 to 8, so each component is 0.4, 0.5, 0.6, 0.7 or
			// 0.8.
			Vector3 tmpRand = new Vector3(Random.Range(4, 9)/10.0f,
			                          Random.Range(4, 9)/10.0f,
			                          Random.Range(4, 9)/10.0f);
			
			Vector3 tmpDir = new Vector3(1f,1f,1f);
			// Values 0.4 to 0.6 turn the direction to −1, and 0.7 or 0.8 keep it at +1.
			if(tmpRand.x < 0.7f) tmpDir.x = -1f;
			if(tmpRand.y < 0.7f) tmpDir.y = -1f;
			if(tmpRand.z < 0.7f) tmpDir.z = -1f;
			sRand.Add(tmpRand);
			sDir.Add(tmpDir);
		}
	}
	
	private void leavesUpdate()
	{
		// leavesRand holds one entry per leaf of the longer of leaves and frontLeaves.
		for(int i = 0; i < leaves.Length; i++)
		{
			leaves[i].transform.eulerAngles = new Vector3(-90 + Mathf.Sin(Time.time * 2 + leavesRand[i] )*1.5f,
			                                              0f,
			                                              0.7f * Mathf.Sin(Time.time * 1.5f + leavesRand[i]));
		}
	}
	
	private void frontLeavesUpdate()
	{
		for(int i = 0; i < frontLeaves.Length; i++)
		{
			frontLeaves[i].transform.eulerAngles = new Vector3(-90 + Mathf.Sin(Time.time * 2 + leavesRand[i])*1.5f,
			                                              0f,
			                                              0.7f * Mathf.Sin(Time.time * 1.5f + leavesRand[i]));
		}
	}
	
	private void barnchesUpdate()
	{
		float brnchDir = 1f;
		for(int i = 0; i < barnches.Length; i++)
		{
			// The first branch sways with an amplitude of 0.25°. Every later branch uses 0.25 ·
			// −4.5 = −1.125°, so it swings the opposite way and further.
			if (i > 0)
				brnchDir = -4.5f;
			
			barnches[i].transform.localEulerAngles = new Vector3(0f,
			                                        0f,
			                                        0.25f * brnchDir* Mathf.Cos(Time.time * 1.5f));
		}
	}
	
	void Update ()
	{
		leavesUpdate();
		frontLeavesUpdate();
		barnchesUpdate();
		
		
		float fSin = Mathf.Sin(Time.time* 2.5f);
		// Light intensity swings between 3.5 and 4.5, and the lamp yaw and halo scale move in step
		// with it.
		fLight.light.intensity = 4 + 0.5f * fSin;
		fonar.transform.eulerAngles = new Vector3(270,
		                                          fSin*2.0f,
		                                          0);
		
		oreol.transform.localScale = new Vector3(oreolScale.x  + 0.1f*fSin,
		                                         oreolScale.y  + 0.1f*fSin,
		                                         oreolScale.z  + 0.1f*fSin);
		
		for(int i = 0; i < svetlyachyki.Length; i++)
		{
			Vector3 tmpPos = new Vector3();
			
			// Example: rand.y = 0.5 gives dir.y = −1, so dMod = 1.75. rand.y = 0.8 gives dir.y =
			// +1, so dMod = 3.05.
			float dMod = 2.25f + sRand[i].y * sDir[i].y;
			float dY = 3.0f * Mathf.Sin(Time.time * dMod) + sRand[i].y;
			
			tmpPos.x = sPos[i].x +  sDir[i].x * 4.5f * Mathf.Cos(Time.time  * dMod) + sRand[i].x;
			tmpPos.y = sPos[i].y +  sDir[i].y * dY + 1;
			// sin·cos equals half of sin(2x), so z sways by ±1 at four times dMod.
			tmpPos.z = sPos[i].z +  sDir[i].z * 2 * Mathf.Sin(Time.time * dMod * 2) * Mathf.Cos(Time.time * dMod * 2) + sRand[i].z;
			
			// dY is negative when sin(t·dMod) < −rand.y/3, so the value passed to SetRQ switches
			// during each vertical swing.
			if (dY< 0)
				svetlyachyki[i].SetRQ(3400);
			else
				svetlyachyki[i].SetRQ(3300);
			
			svetlyachyki[i].gameObject.transform.position = tmpPos;
			// This adds to the current scale every frame, so the change builds up and depends on
			// the frame rate.
			svetlyachyki[i].gameObject.transform.localScale += (new Vector3(Mathf.Sin(Time.time * 2) / 800.0f, Mathf.Sin(Time.time * 2) / 800.0f,0));
		}
	}
}
