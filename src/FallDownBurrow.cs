/*
 * Gives the object a constant downward velocity of 6 at start. Once its y is below -4.31 or at
 * least 12, it destroys itself and spawns the particle prefab unless the hat is caught, and it
 * re-enables hat spawning either way.
 */
using UnityEngine;

public class FallDownBurrow:MonoBehaviour {
	public ParticleSystem pref;

	float speed = -6.0f;
	float sup = 12.0f;
	float inf = -4.31f;
	// Use this for initialization
	void Start() {	
		gameObject.rigidbody.velocity = new Vector3(0,this.speed, 0);
	}
	
	// Update is called once per frame
	void Update() {
		if (this.transform.position.y < this.inf || this.transform.position.y >= this.sup) {
			if (!HatSpawner.isCatched) {
				Destroy(gameObject);
				Instantiate(pref, this.gameObject.rigidbody.position, Quaternion.identity);
			
			}
			
			HatSpawner.isActive = true;
			
		}
	}
}
