/*
 * Keeps the first instance of each T in a static field during Awake and destroys the whole
 * GameObject of any later duplicate.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    public static T Instance;
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this as T;
        }
        else if (Instance != this as T)
        {
            Destroy(gameObject);
        }
    }
}
