/*
 * Holds one keyframe of a frame-by-frame animation: objects to switch on, objects to switch off,
 * stored transform snapshots and a time value. showFrame activates and deactivates the listed
 * objects and then writes each snapshot back to its object. StroreTransforms builds those
 * snapshots from the current state of the on and off objects, so it must run before showFrame has
 * anything to restore.
 */
using UnityEngine;

[System.Serializable]
public class AnimationFrame {
	public GameObject[] on;
	public GameObject[] off;
	public AnimationTransforms[] transforms;
	public float time;
	
	public void showFrame(){
		
		// Returns before the transform loop too, so no snapshots are applied when both lists are
		// empty.
		if (on.Length < 1 && off.Length < 1){
			return;
		}

		foreach (GameObject item in on) {
			if (item == null){
				continue;
			}	
			
			 CustomFunctions.SetActiveRecursively(item, true);
			
		}
				
		foreach (GameObject item in off) {
			if (item == null){
				continue;
			}
			
			CustomFunctions.SetActiveRecursively(item, false);
		}

		foreach (AnimationTransforms item in transforms) {
			if (item.gameObject == null){
				continue;
			}

			item.gameObject.transform.localPosition = item.position;
			item.gameObject.transform.eulerAngles = item.rotation;
			item.gameObject.transform.localScale = item.scale;
		}
	}

	public void StroreTransforms(){
		System.Collections.Generic.List<AnimationTransforms> list = new System.Collections.Generic.List<AnimationTransforms>();

		foreach (GameObject item in on) {
			if (item == null){
				continue;
			}	
			AnimationTransforms at = new AnimationTransforms();
			at.SetTransforms(item);
			list.Add(at);
		}

		foreach (GameObject item in off) {
			if (item == null){
				continue;
			}	
			AnimationTransforms at = new AnimationTransforms();
			at.SetTransforms(item);
			list.Add(at);
		}

		// Replaces the whole array, so snapshots of objects no longer in either list are dropped.
		transforms = list.ToArray();
	}
}
