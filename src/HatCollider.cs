using UnityEngine;

public class HatCollider : MonoBehaviour {
	
	// Use this for initialization
	void Start () {
				
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	/// <summary>
	/// Any collider except the two ground objects counts as a catch: the hit object is destroyed
	/// and the game ends.
	/// </summary>
	void OnTriggerEnter(Collider theCollision){	
		GameObject whatIHit = theCollision.gameObject;
		if (whatIHit.name!= "ground" && whatIHit.name!="groundHigher") {
			Singleton<iOSBinding>.instance.Log("BOOOM");
			MouseSpawner.isCought=true;

			// With the trigger off, later overlaps no longer reach OnTriggerEnter, so one hat
			// catches once.
			gameObject.collider.isTrigger=false;
			HatSpawner.isCatched = true;
			Destroy(whatIHit);
			BasePIB.TheEnd();
		}
	}
}
