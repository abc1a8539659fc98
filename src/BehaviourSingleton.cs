/*
 * Caches the first active T found in the scene and searches again whenever the cache compares
 * null, for example after it is destroyed.
 */
using UnityEngine;

public class BehaviourSingleton<T> : BaseBehaviour where T : BehaviourSingleton<T>
{
    private static T m_Instance;

    public static T instance
    {
        get
        {
            if (m_Instance == null)
            {
                m_Instance = FindObjectOfType<T>();
            }
            return m_Instance;
        }
    }
}
