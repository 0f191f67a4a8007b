/*
 * Makes the house dance for a fixed time after its object is tapped. A tap on go while idle starts
 * the puff particles, turns the smoke on, loops houseMusic on the shared
 * MainMenu.mainMenu.houseMusic player and starts every rot and up_down item. Update then tracks
 * the elapsed time and calls stopHouseDance once playTime seconds have passed, which undoes each
 * of these steps.
 */
using UnityEngine;
using System.Collections.Generic;


public class HouseAnim : EnvironmentBase{
	public GameObject go;

	public List<rot> rotateObjects;
	public List<up_down> positionObjects;

	public string houseMusic;

	public smoke_anim smoke;
	public ParticleSystem puff;

	public float playTime = 2;

	protected float clickedTime = 0;
	protected float tempTime = 0;
	protected bool animationStarted = false;
	protected bool animationStopping = false;

	// Use this for initialization
	void Start () {		
		this.animationStarted = false;
		this.animationStopping = false;

		// Lists left null get one default item each, so the start and stop loops always have
		// something to iterate.
		if (rotateObjects == null)
			rotateObjects = new List<rot>{new rot()};

		if (positionObjects == null)
			positionObjects = new List<up_down>{new up_down()};

		smoke.isStop = true;
	}

	void Update () {
		if (isBlocked)
		    return;

		if (Input.GetMouseButtonDown(0)) {
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit hit;
			if (Physics.Raycast(ray, out hit)) {
				GameObject tappedObject = hit.collider.gameObject;
				if (tappedObject == go) {
					if (!this.animationStarted){
						CustomFunctions.SetActiveRecursively(puff.gameObject, true);						
						puff.Play();
						
						smoke.isStop = false;
						if (MainMenu.mainMenu.houseMusic == null) {
							MainMenu.mainMenu.houseMusic = new CoreAudio();
						}
						
						MainMenu.mainMenu.houseMusic.Load(houseMusic, this.gameObject, false);
						MainMenu.mainMenu.houseMusic.AudioLoop = true;
						MainMenu.mainMenu.houseMusic.Play();

						this.animationStarted = true;
						this.clickedTime = Time.time;
						this.tempTime = clickedTime;

						foreach (rot item in rotateObjects) {
							item.StartAnimation();
						}

						foreach (up_down item in positionObjects) {
							item.StartAnimation();
						}
					}
				}
			}
		}

		if (this.animationStarted){
			// tempTime trails Time.time by one frame, so the stop lands on the frame after
			// playTime is reached. With playTime 2 and a tap at 10 s, the dance stops once
			// tempTime has reached 12.
			if (tempTime - clickedTime < playTime){
				this.tempTime = Time.time;
			} else {
				stopHouseDance();
			}
		}
	}

protected void stopHouseDance() {
	puff.Stop();
	
	if (MainMenu.mainMenu.houseMusic != null) {
		MainMenu.mainMenu.houseMusic.Stop();
	}
	
	smoke.isStop = true;
	
	foreach (rot item in rotateObjects) {
		item.Stop();
	}

	foreach (up_down item in positionObjects) {
		item.Stop();
	}
	
	tempTime = 0;
		
	this.animationStarted = false;
}
}
