/*
 * Memory tools for debug builds only: OnGUI draws the allocated memory in red near the top left,
 * and pressing M forces a full garbage collection.
 */
using UnityEngine;
using System;

public class MemoryUi : MonoBehaviour
{
    /// <summary>
    /// Bytes in a megabyte, used to scale the profiler figure.
    /// </summary>
    const int MB = 1024 * 1024;

	void OnGUI()
	{
		if (Debug.isDebugBuild)
		{
			string strRAM = getAvailableRAM();
			var style = new GUIStyle(GUI.skin.label);
			style.normal.textColor = Color.red;
			Vector2 textSize = GUI.skin.label.CalcSize(new GUIContent(strRAM));
			GUI.Label(new Rect(new Vector2(0, 20), textSize),  strRAM, style);
		}
	}

    void Update()
    {
        if (Debug.isDebugBuild && Input.GetKeyDown(KeyCode.M))
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            // The second collect picks up objects released by the finalizers that ran in between.
            GC.Collect();
        }
    }

    static string getAvailableRAM()
    {
        // Integer division truncates, so 5,500,000 bytes shows as 5MB.
        return Profiler.GetTotalAllocatedMemory() / MB + "MB";
    }
}
