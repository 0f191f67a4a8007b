/*
 * Drops the object at a constant 5.5 downward and sets global gravity to -1 on y. Once y leaves
 * the range [-2.5, 12) with no catch, it destroys the object, spawns the particle prefab and
 * signals a miss through isDestroyed and MouseSpawner.missCount, which MouseSpawner's Update
 * polls.
 */
using UnityEngine;

public class FallDownScript : MonoBehaviour {

	public ParticleSystem pref;
	public static bool isDestroyed;
	float speed = -5.5f;
	float sup = 12.0f;
	float inf = -2.5f;
	// Use this for initialization
	void Start () {	
		FallDownScript.isDestroyed = false;
		Physics.gravity = new Vector3(0, -1.0F, 0);
		gameObject.rigidbody.velocity = new Vector3(0,this.speed, 0);
	}
	
	// Update is called once per frame
	void Update () {
		// While the hat is caught the object is not destroyed, so this branch repeats every frame
		// the object stays out of range.
		if (this.transform.position.y < this.inf || this.transform.position.y >= this.sup) {
			if(!HatSpawner.isCatched){
				FallDownScript.isDestroyed = true;
				Destroy(gameObject);
				Instantiate(pref, this.gameObject.rigidbody.position, Quaternion.identity);
				MouseSpawner.missCount++;
			}

			HatSpawner.isActive = true;
		
		}
	}
}
