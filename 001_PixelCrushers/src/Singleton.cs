using UnityEngine;

/// <summary>
/// Instance is the existing object of type T, found in the scene on first use; when there is none,
/// a new object carrying T is made and kept across level loads.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T _instance;

    public static T Instance
    {
        get
        {
            // Unity's null: an instance destroyed by a load or a reset is looked up again.
            if (_instance == null)
            {
                _instance = (T)FindObjectOfType(typeof(T));

                if (_instance == null)
                {
                    GameObject singleton = new GameObject("(singleton) " + typeof(T).Name);
                    _instance = singleton.AddComponent<T>();
                    DontDestroyOnLoad(singleton);
                }
            }

            return _instance;
        }
    }
}
