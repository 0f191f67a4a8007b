/*
 * Moves, rescales or hides a GameObject according to the screen's aspect-ratio class. The static
 * resolution property classifies the screen once and caches the result. OnEnable reads that class,
 * picks the matching inspector-set RResolutionAdapt entry and, if that entry is marked active,
 * applies its settings to the transform. A screen classed Other has no entry, so its object is
 * left as it is.
 */
using UnityEngine;

public class ResolutionAdapter : MonoBehaviour {

	public enum Resolution{
		None,
		Screen4x3,
		Screen16x11,
		Screen3x2,		
		Screen16x10,
		Screen5x3,
		Screen1024x600,
		Screen16x9,
		Other

	}
	[System.Serializable]
	public class RResolutionAdapt{
		public bool active;
		public bool enabled;
		public Resolution resolution;
		public Vector2 position;
		public Vector2 scale;
		public RResolutionAdapt(Resolution res){
			resolution = res;
		}
	}
	static Resolution _resolution;
	public RResolutionAdapt resolution16x9		 	= new RResolutionAdapt(Resolution.Screen16x9);
	public RResolutionAdapt resolution16x10 		= new RResolutionAdapt(Resolution.Screen16x10);
	public RResolutionAdapt resolution16x11 		= new RResolutionAdapt(Resolution.Screen16x11);
	public RResolutionAdapt resolution3x2  			= new RResolutionAdapt(Resolution.Screen3x2);
	public RResolutionAdapt resolution4x3 			= new RResolutionAdapt(Resolution.Screen4x3);
	public RResolutionAdapt resolution1024x600 		= new RResolutionAdapt(Resolution.Screen1024x600);
	public RResolutionAdapt resolution5x3 			= new RResolutionAdapt(Resolution.Screen5x3);

	void  OnEnable(){
		
		RResolutionAdapt cadapt = null;
        Resolution res = resolution;

		switch(res){
		case Resolution.Screen5x3 : 
			cadapt = resolution5x3 ;
			break;
		case Resolution.Screen4x3 :
			cadapt = resolution4x3 ;
			break;
		case Resolution.Screen3x2 :
			cadapt = resolution3x2 ;
			break;			
		case Resolution.Screen16x9 :
			cadapt = resolution16x9 ;
			break;
		case Resolution.Screen16x10 : 
			cadapt = resolution16x10 ;
			break;
		case Resolution.Screen16x11 :
			cadapt = resolution16x11 ;
			break;
		case Resolution.Screen1024x600 :
			cadapt = resolution1024x600 ;
			break;
		}

		// Nothing is applied for Other or for an inactive entry; an active entry writes its
		// position even when the object was just deactivated, keeping the current local z.
		if(cadapt != null && cadapt.active){
			if(!cadapt.enabled){
				CustomFunctions.SetActiveRecursively(gameObject, false);
			}
			
			
			Vector3 newpos = transform.localPosition;
			newpos.x = cadapt.position.x;
			newpos.y = cadapt.position.y;
			transform.localPosition = newpos;
			
			// A zero x marks the scale as unset, which is also the default for a new entry, so the
			// existing localScale is kept.
			if(cadapt.scale.x != 0){
				
				transform.localScale = new Vector3(cadapt.scale.x,cadapt.scale.y,1);
				
			}

		}
	}
	public static Resolution resolution{
		get{

			// _resolution starts as None and is filled on first read, so later changes in screen
			// size are not picked up. Example: 1920x1080 gives 1.7778, which first passes the 16x9
			// bound; 1024x600 gives 1.7067, which lands in Screen1024x600; a portrait screen gives
			// the same ratio because the longer side is always divided by the shorter.
			if (_resolution == Resolution.None){
				float rat =  (float)Mathf.Max(Screen.width, Screen.height) / (float)Mathf.Min(Screen.width, Screen.height);
				if(rat <= 1.343334f){ //4x3
					_resolution = Resolution.Screen4x3;
				} else if (rat <= 1.464546f){ //16x11
					_resolution = Resolution.Screen16x11;
				} else if (rat <= 1.51f){ //3x2 
					_resolution = Resolution.Screen3x2;
				} else if (rat <= 1.61f){ //16x10
					_resolution = Resolution.Screen16x10;
				}else if (rat <= 1.676667f){ //5x3
					_resolution = Resolution.Screen5x3;
				}else if (rat <= 1.72){ //1024x600
					_resolution = Resolution.Screen1024x600;
				}else if(rat <= 1.787778f){ //16x9
					_resolution = Resolution.Screen16x9;
				}else{ //other
					_resolution = Resolution.Other;
				}
							
			}
			return _resolution;
		}
	}
}
