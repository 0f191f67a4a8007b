/*
 * Finds the single ParentControl in the scene on first use and keeps it across scene loads. Show
 * chooses one of three AlertParentControl objects by EnvironmentType and places it, then
 * subscribes the static onSuccess and onFailed handlers and opens it. Whichever result comes back
 * raises the matching static event and detaches both handlers from the current control. The
 * handlers use the static _instance and its control field, so they rely on Show having run first.
 */
using UnityEngine;
using System;

namespace ParentControl
{
	public class ParentControl : MonoBehaviour
	{
		public EnvironmentType type;
		public AlertParentControl control_Main;
		public AlertParentControl control_Ru;
		public AlertParentControl control_Euro;
		[HideInInspector]
		public AlertParentControl control;

		// Singleton instance (Only For One Scene)
		private static ParentControl _instance;
		/// <summary>
		/// The lock stops two callers of checkAvailability from both running the scene search and
		/// assigning _instance at the same time.
		/// </summary>
		private static object _lock = new object();
		
		// Static singleton variable initialize status
		public static bool initialized = false;
		
		// CheckAvalability
		public static bool checkAvailability()
		{
			lock (_lock)
			{
				if (_instance == null)
				{
					// If no ParentControl is found, _instance stays null and false is returned, so
					// the next call searches the scene again.
					_instance = (ParentControl)FindObjectOfType(typeof(ParentControl));
					if ( _instance == null )
						return false;
					
					// Once found, the object survives scene loads and later calls return the
					// cached instance without searching.
					DontDestroyOnLoad(_instance);
					
					return true;
				}
				
				return true;
			}
		}
		
		// Instance (Only For One Scene. Searches the scene on null)
		public static ParentControl getInstance()
		{
			if(checkAvailability())
				return _instance;
			
			return null;
		}
		
		// Static helper variables
		public static bool processing = false;

		// Event on processed
		public static event Action<bool> onParentControlReady;
		
		// Event on failed
		public static event Action onParentControlFailed;
		
		// Event on successed
		public static event Action onParentControlSuccessed;
		
		public static void Show(EnvironmentType type)
		{
			var instanse = ParentControl.getInstance();
			instanse.type = type;
			
			if(instanse!=null)
				Singleton<iOSBinding>.instance.Log("Control: " + instanse.name);
			
			// The default case leaves control as the previous call set it.
			switch(type){
			case EnvironmentType.BOOKSTORE:
				// Both main-store cases use control_Main. They differ only in root x (0 or 20) and
				// in scale (1, or 0.75 on x and y), with hidden positions 16 units below.
				instanse.control = instanse.control_Main;
				instanse.transform.position = new Vector3(0,0,-4);
				instanse.control.gameObject.transform.localScale = Vector3.one;
				instanse.control.hidePosition = new Vector3(0,-16,0);
				instanse.control.showPosition = new Vector3(0,0,0);
				instanse.control.tempHidePosition = new Vector3(0,-16,0);
				break;
			case EnvironmentType.INSIDE_BOOK:
				instanse.control = instanse.control_Main;
				instanse.transform.position = new Vector3(20,0,-4);
				instanse.control.gameObject.transform.localScale = new Vector3(0.75f,0.75f,1);
				instanse.control.hidePosition = new Vector3(0,-16,0);
				instanse.control.showPosition = new Vector3(0,0,0);
				instanse.control.tempHidePosition = new Vector3(0,-16,0);
				break;
			// EURO and RUSSIAN only swap the control; position, scale and show/hide points stay as
			// the scene set them.
			case EnvironmentType.EURO:
				instanse.control = instanse.control_Euro;
				break;
			case EnvironmentType.RUSSIAN:
				instanse.control = instanse.control_Ru;
				break;
			default:
				break;
			}
			
			instanse.control.onSuccess += onSuccess;
			instanse.control.onFailed += onFailed;
			instanse.control.Open(true);
		}
		
		public static void onSuccess(){
			Singleton<iOSBinding>.instance.Log ("success");
			if(onParentControlSuccessed != null)
				onParentControlSuccessed();
			
			var instanse = ParentControl.getInstance();
			// This detaches from the current control, so that control must still be the one Show
			// subscribed to.
			instanse.control.onSuccess -= onSuccess;
			instanse.control.onFailed -= onFailed;
		}
		
		public static void onFailed(){
			Singleton<iOSBinding>.instance.Log ("failed");
			if(onParentControlFailed != null)
				onParentControlFailed();
			
			var instanse = ParentControl.getInstance();
			instanse.control.onSuccess -= onSuccess;
			instanse.control.onFailed -= onFailed;
		}
	}
}
