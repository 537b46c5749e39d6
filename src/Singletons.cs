/*
 * Gives each MonoBehaviour type T a single instance that is found or created on first use.
 * Instance first looks for an existing object of T. If there is none, it creates a GameObject
 * carrying T under one container that persists across scene loads and is shared by every singleton
 * type. After OnApplicationQuit has run, Instance logs a warning and returns null, so nothing is
 * created during shutdown.
 */
using UnityEngine;
using Pridedex.Logging;



public class SingletonContainer : MonoBehaviour
{
    /// <summary>
    /// Static in a non-generic base class, so created singletons of every T are parented under this
    /// one object.
    /// </summary>
    protected static GameObject container;
}

public class UnitySingleton<T> : SingletonContainer
    where T : MonoBehaviour
{
    public static T Instance
    {
        get
        {
            // Once the application quits this returns null, so no singleton is made again.
            if (applicationIsQuitting)
			{
                Journal.LogWarning(null, "[Singleton] Instance '" + typeof(T) + "' already destroyed on application quit. Won't create again - returning null.");
				return null;
			}
			
            lock(_lock)
			{
    			if (_instance == null)
    			{
                    _instance = (T)FindObjectOfType(typeof(T));
                    // When more than one object of T exists, the first one found is returned after
                    // an error is logged, and nothing is created.
                    if (FindObjectsOfType(typeof(T)).Length > 1)
                    {
                        Journal.LogError(_instance, "[Singleton] Something went really wrong  - there should never be more than 1 singleton! Reopening the scene might fix it.");
                        return _instance;
                    }

    				if (_instance == null)
					{
                        if (container == null)
                        {
                            container = new GameObject();
                            container.name = "Singleton Container";

                            DontDestroyOnLoad(container);
                        }
                        
    				    GameObject singleton = new GameObject();
                        // Parenting under the container keeps the new object alive across scene
                        // loads, because DontDestroyOnLoad was applied to the container.
                        singleton.transform.SetParent(container.transform, false);
                        _instance = singleton.AddComponent<T>();
    				    singleton.name = "(singleton) " + typeof(T).ToString();
					}
					else
					{
				        Journal.LogDebug(_instance, "[Singleton] Using instance already created: " + _instance.gameObject.name);
					}
				}
	
			    return _instance;
            }
        }
    }
	
    /// <summary>
    /// These fields are static per closed generic type, so each T has its own lock, instance and
    /// quitting flag.
    /// </summary>
    private static object _lock = new object();
    private static T _instance;
    private static bool applicationIsQuitting = false;
	
	public virtual void OnDestroy () 
	{
	}

	void OnApplicationQuit () 
	{
		applicationIsQuitting = true;
	}
	
}
