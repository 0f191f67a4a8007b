/*
 * Subscribes Close to the GKObject's tap while enabled and unsubscribes on disable. A tap destroys
 * the mouse and hat, then tweens the object named "PIB" to (0,-15,0) and destroys it when the move
 * completes.
 */
using UnityEngine;

public class ButtonClose : MonoBehaviour {
	
	//----------------------------------//
	
	public GKObject close;

	//----------------------------------//
	
	void OnEnable(){
		close.onTap += Close;
		Singleton<iOSBinding>.instance.Log("CLOSED");
	}
	
	//----------------------------------//
	
	void Close(GKBase element, int count){
		Singleton<iOSBinding>.instance.Log("Close");

		MouseSpawner.destroyMouse();
		HatSpawner.destroyHat();
		Tween.MoveTo(GameObject.Find("PIB").gameObject,"position", new Vector3(0,-15,0), 
		             "oncomplete", ()=>{
			Destroy(GameObject.Find("PIB"));
		});
	}
	
	//----------------------------------//
	
	void OnDisable(){
		close.onTap -= Close;
	}

	void Start () {
	
	}

	void Update () {
	
	}
}
