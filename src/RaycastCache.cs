/*
 * Raycasts UI at the mouse position with one shared pointer and list; each call clears that list,
 * so copy results to keep them.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;

public class RaycastCache : MonoBehaviour
{
	static PointerEventData pointer = new PointerEventData(EventSystem.current);
	static List<RaycastResult> results = new List<RaycastResult>();

	public static List<RaycastResult> RaycastFromMousePos()
	{
		results.Clear();
		pointer.position = Input.mousePosition;
		EventSystem.current.RaycastAll(pointer, results);
		return results;
	}
}
