using UnityEngine;

/// <summary>
/// The one object of T: found in the loaded scenes, or created on first use and kept across scenes.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T _instance;
    private bool _isInitialized;

    public static T Instance
    {
        get
        {
            if (_instance != null)
            {
                return _instance;
            }

            _instance = FindObjectOfType<T>(true);
            if (_instance == null)
            {
                var go = new GameObject(typeof(T).Name);
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<T>();
            }
            var singleton = _instance as Singleton<T>;
            if (singleton != null && !singleton._isInitialized)
            {
                singleton._isInitialized = true;
                singleton.Initialize();
            }
            return _instance;
        }
    }

    protected virtual void Initialize()
    {
    }
}
