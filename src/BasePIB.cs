/*
 * Runs a pop-up scene. Showing it fades the background in over one second, then fades in the
 * curtain and vase, activates every entry of _objects and spawns a mouse through MouseSpawner.
 * Closing destroys the mouse and hat, deactivates the objects and fades everything out, and sets
 * isClosed once the background fade completes. The static _ptr holds the last awakened instance,
 * so TheEnd can schedule Played two seconds later without a reference.
 */
using UnityEngine;

public class BasePIB : PopUpBase {

	public GameObject background;
	public GameObject curtain;
	public GameObject vase;
	public GameObject []_objects;
	public static BasePIB _ptr;

	// Use this for initialization
	void Awake () {
		_ptr = this;
		Tween.OpacityTo(curtain, "to", 1, "time", 0.0f);
		Tween.OpacityTo(vase, "to", 1, "time", 0.0f);
	}
	
	void Start () {
	
	}

	void Update () {
	
	}

	public static void TheEnd(){
		// _ptr is assigned only in Awake, so TheEnd needs an awakened instance before it is
		// called.
		_ptr.Invoke ("Played", 2.0f);
	}

	protected override void OnShow () {
		StartGame();
	}
	protected override void OnClose () {
		EndGame();
	}

	void StartGame(){
		// Opacity is zeroed before activation so that the one-second tween starts from fully
		// transparent.
		background.gameObject.GetComponent<GKObject>().opacity = 0f;
		background.SetActive(true);
		Tween.OpacityTo (background.gameObject.GetComponent<GKObject>(),"to", 1f, "time", 1.0f, "oncomplete",()=>{
			SetOpacityGO();
			SetActiveGO(true);
			MouseSpawner.SpawnMouse();
		});
	}
	void EndGame(){
		MouseSpawner.destroyMouse ();
		HatSpawner.destroyHat ();
		SetActiveGO (false);
		Tween.OpacityTo (background.gameObject.GetComponent<GKObject> (), "to", 0f, "time", 1f, "oncomplete", () => {
			background.SetActive (false);
			isClosed = true;
		});
		Tween.OpacityTo (curtain.gameObject.GetComponent<GKObject> (), "to", 0f, "time", 0.5f);
		Tween.OpacityTo (vase.gameObject.GetComponent<GKObject>(), "to",0f, "time", 0.5f,"oncomplete", ()=>{
			curtain.SetActive(false);
			vase.SetActive(false);
		});
	}
	void SetOpacityGO(){
		// Curtain and vase are reset to zero opacity and faded in again each time the background
		// fade finishes.
		curtain.gameObject.GetComponent<GKObject>().opacity = 0f;
		vase.gameObject.GetComponent<GKObject>().opacity = 0f;
		curtain.SetActive(true);
		vase.SetActive(true);
		Tween.OpacityTo(curtain.gameObject.GetComponent<GKObject>(), "to", 1f, "time", 1f);
		Tween.OpacityTo(vase.gameObject.GetComponent<GKObject>(), "to", 1f, "time", 1.0f);
	}

	void SetActiveGO(bool state){
		for(int i = 0; i < _objects.Length; i++){
			_objects[i].SetActive(state);
			Singleton<iOSBinding>.instance.Log(_objects[i].name.ToString());
		}
	}
}
