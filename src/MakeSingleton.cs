/*
 * Keeps only the first object with a given name alive across scene loads and destroys later
 * same-named objects at once, using a name set shared by every instance.
 */
using System.Collections.Generic;
using UnityEngine;

public class MakeSingleton : MonoBehaviour
{

	private bool _RemoveFromList = true;

    public static HashSet<string> _LoadedSingletons = new HashSet<string>();

	void Awake()
	{
        if(!_LoadedSingletons.Contains(gameObject.name)) 
        {
            DontDestroyOnLoad(gameObject);
            _LoadedSingletons.Add(gameObject.name);
        }
        else
        {
             // Cleared so this duplicate's OnDestroy leaves the survivor's name in the set.
             _RemoveFromList = false;
             DestroyImmediate(gameObject);
        }
        
	}

    void OnDestroy() 
    {
        if(_RemoveFromList) 
        {
            _LoadedSingletons.Remove(gameObject.name);
        }
    }

}
