/*
 * Spawns one hat per tap. While isActive is set and nothing is caught, a mouse press or any touch
 * clears isActive and instantiates the hat under "PIB", offset by the pointer's x. The falling
 * scripts set isActive back when the hat leaves their range. The static flags are shared with
 * those scripts and the collider, and destroyHat resets both flags.
 */
using UnityEngine;

public class HatSpawner : MonoBehaviour {
	
	public static HatSpawner _ptr;
	public static bool isActive;
	public static bool isCatched;
	public Transform hatPrefab;
	private Transform hat;
	// Use this for initialization
	void Awake(){
		_ptr = this;
		isActive = true;
		isCatched = false;
	}

	void Start () {

	}
	
	// Update is called once per frame
	void Update () {
		if(isActive)
			if(Input.GetMouseButtonDown(0) || Input.touchCount>0){
				if(!isCatched){
					isActive = false;
					SpawnHat();
				}
			}

	}
	
	private void SpawnHat(){
		Vector3 mousePos = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 1.0f));
		// Pointer world x 21.5 gives 1.5; x 30 gives 10, clamped to 3; x 0 gives -20, clamped to
		// -3.
		float xPos = Mathf.Clamp(mousePos.x - 20.0f, -3.0f,3.0f);
		Vector3 Tpos = transform.position + new Vector3(xPos, 0.0f, -0.4f);
		hat = (Transform) Instantiate(hatPrefab, Tpos, Quaternion.identity);
		hat.gameObject.transform.parent = GameObject.Find("PIB").gameObject.transform;
	}
	public static void destroyHat(){
		// _ptr is set only in Awake, so destroyHat needs an awakened spawner.
		if (_ptr.hat != null) {
			Destroy(_ptr.hat.gameObject);
			
		} 
		isActive = true;
		isCatched = false;
		
	}
}
