using UnityEngine;

/// <summary>
/// Base of the app's managers: the instance in the scene, or one made on first use.
/// </summary>
public abstract class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T _instance;

    public static T instance
    {
        get
        {
            if (_instance == null)
            {
                // Finds a scene instance even before its own Awake has run.
                T found = FindObjectOfType<T>();
                if (found != null)
                {
                    _instance = found;
                }
                else if ((object)_instance == null)
                {
                    _instance = new GameObject(typeof(T).Name).AddComponent<T>();
                }
                // Otherwise the cached one was destroyed, as during teardown, and it is returned
                // rather than a new one made.
            }
            return _instance;
        }
    }

    protected virtual void Awake()
    {
        _instance = this as T;
    }
}
