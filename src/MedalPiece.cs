/*
 * A draggable medal piece that records its starting local position in Awake and tints its stone's
 * mesh with a color given as RGB in a Vector3.
 */
using UnityEngine;

public class MedalPiece : MonoBehaviour {
	
	#region Members
	
	[HideInInspector]
	public Vector3 position;

	[HideInInspector]
	public GKObject stone;
	
	public GKObject shadow;
	
	public GKObject blik;
	#endregion
	
	
	#region Unity Callback
	
	void Awake()
	{
		position = transform.localPosition;
	}

	#endregion
	
	
	#region Public Methods

	public void SetColor(Vector3 stoneColor){
		Tween.Stop (GetComponent<GKObject> ());
		Color col = new Color(stoneColor.x,
					stoneColor.y,
					stoneColor.z, 
					1);
		stone.color = col;
		for(int i = 0; i < stone.colors.Length; i++)
			stone.colors[i] = col;
		
		stone.mesh.colors = stone.colors;
	}
	
	#endregion

}
