using UnityEngine;

public class DestroyAT : MonoBehaviour {
	public float destroyTime = 5.0F;
	// Use this for initialization
	void Start () {
		// The object is removed destroyTime seconds after Start.
		Destroy(gameObject, destroyTime);
	}
}
