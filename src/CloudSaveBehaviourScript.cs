/*
 * Adds the Android cloud check component to this object when it starts.
 */
using UnityEngine;

public class CloudSaveBehaviourScript : MonoBehaviour
{
	void Start()
	{
		gameObject.AddComponent<CloudSaveBehaviourScriptAndroid>();
	}
}
