using UnityEngine;

/// <summary>
/// Writes Awake, Start, OnEnable and OnDisable, and each Update when LogUpdate is set, to the error
/// log. The object is passed as context so each entry links to it.
/// </summary>
public class DebugGameObjectEvents : MonoBehaviour 
{
    public bool LogUpdate;

    void Start()
    {
        Debug.LogError("Start", gameObject);
    }

    void Awake()
    {
        Debug.LogError("Awake", gameObject);
    }

    void Update()
    {
        if (LogUpdate)
            Debug.LogError("Update", gameObject);
    }

    void OnEnable()
    {
        Debug.LogError("OnEnable", gameObject);
    }

    void OnDisable()
    {
        Debug.LogError("OnDisable", gameObject);
    }
}
