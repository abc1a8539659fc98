/*
 * Holds a list of objects to remove and a coroutine that forces a garbage collection one frame
 * after it starts.
 */
using UnityEngine;
using System.Collections;
using System;

public class CrowdController : MonoBehaviour {

	public GameObject[] objectsToDestroy;
	
	public void DestroyCrowd()
	{

	}
	
	IEnumerator CallGC()
	{
		yield return null;
		GC.Collect();
	}
}
