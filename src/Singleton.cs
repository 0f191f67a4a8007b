/*
 * Generic MonoBehaviour singleton. The instance getter first looks for an existing T in the scene;
 * failing that, it creates one on a new GameObject kept across scene loads under a shared parent
 * tagged Singleton. Subclasses put their setup in an Init override, which runs once on the created
 * instance.
 */
using UnityEngine;

public abstract class Singleton<T> : MonoBehaviour where T : Singleton<T> {
	private static T _instance;
 
	protected Singleton()
	{
		
	}
	
	private static object _lock = new object();
	
	private static GameObject parentObj = null;
	
	public static T instance
    {
        get 
		{
			if (applicationIsQuitting) 
			{
				Debug.LogWarning("[Singleton] Instance '"+ typeof(T) +"' already destroyed on application quit." +
					" Won't create again - returning null.");
				return null;
			}
			
			lock(_lock)
			{
				if (_instance == null)
				{
					_instance = (T) FindObjectOfType(typeof(T));
					
					// This check runs only while no instance is cached. With more than one T in
					// the scene, it logs an error and returns the found one without calling Init.
					if ( FindObjectsOfType(typeof(T)).Length > 1 )
					{
						Debug.LogError("[Singleton] Something went really wrong " +
							" - there should never be more than 1 singleton!" +
							" Reopenning the scene might fix it.");
						return _instance;
					}
					
					if (_instance == null)
					{
						GameObject tObj = new GameObject();
						_instance = tObj.AddComponent<T>();
						tObj.name = typeof(T).ToString() + "(singleton)";
						
						if( parentObj == null )
						{
							// The Singleton tag must be defined in the project's tag list, or this
							// lookup and the tag assignment below throw.
							parentObj = GameObject.FindGameObjectWithTag("Singleton");
							
							if (parentObj == null)
							{
								parentObj = new GameObject("Singleton");
								parentObj.tag = "Singleton";
							}
							
							DontDestroyOnLoad(parentObj);
						}
						
						tObj.transform.parent = parentObj.transform;
						DontDestroyOnLoad(tObj);
						
						// Init runs only for instances created here; an instance found in the
						// scene never gets it.
						_instance.Init();
						
					}
					else
					{
						Debug.Log("[Singleton] Using instance already created: " + _instance.gameObject.name );
					}
				}
				
				return _instance;
			}
        }
		
		
    }
	
	public virtual void Init()
	{
		
	}
						
	private static bool applicationIsQuitting = false;
	
	public static void setDisableApplicationQuitnig()
	{
		applicationIsQuitting = false;
	}
	
	public void OnDestroy () 
	{
	}	
}
