/*
 * Gives each MonoBehaviour subclass T one static instance. The first read searches the scene for
 * an object of type T and caches it, under a lock that is separate for each T. Once the
 * application starts quitting, reads return null and do not search again.
 */
using UnityEngine;

public abstract class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{

    protected Singleton()
    {
    }

    private static T _instance = null;

    private static object _lock = new object();

    private static bool appIsQuitting = false;

    public static T instance
    { get {
            if(appIsQuitting)
            {
                return null;
            }
            lock(_lock)
            {
                if (_instance == null)
                    _instance = (T)FindObjectOfType(typeof(T));
                return _instance;
            }   
        } }

    public void OnApplicationQuit()
    {
        appIsQuitting = true;
    }
}
