/*
 * Gives each component type one shared instance: Instance returns the cached one, otherwise finds
 * one in the scene, otherwise creates it on a new GameObject.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : Component
{
    private static T _instance;

    public static T Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<T>();
                if (_instance == null)
                {
                    _instance = new GameObject().AddComponent<T>();
                }
            }

            return _instance;
        }
    }

    protected virtual void Awake()
    {
        // Each Awake overwrites the cache, so the last instance to wake becomes the shared one.
        _instance = this as T;
    }
}
