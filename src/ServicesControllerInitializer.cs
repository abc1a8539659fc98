using UnityEngine;

/// <summary>
/// Component whose Start method is empty, so it does no work.
/// </summary>
public class ServicesControllerInitializer : MonoBehaviour 
{
	void Start()
	{
    }
}
