/*
 * Records a GameObject together with its local position, local Euler rotation and local scale, as
 * they are when SetTransforms is called.
 */
using UnityEngine;

[System.Serializable]
public class AnimationTransforms {

	public GameObject gameObject;
	public Vector3 position;
	public Vector3 rotation;
	public Vector3 scale;

	public void SetTransforms(GameObject g){
		gameObject = g;
		position = g.transform.localPosition;
		rotation = g.transform.localEulerAngles;
		scale = g.transform.localScale;
	}
}
