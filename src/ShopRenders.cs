/*
 * Deactivates its own GameObject on the third Update after it starts updating.
 */
using UnityEngine;

public class ShopRenders : MonoBehaviour
{
	int m_Count = 3;

	void Start()
	{
	}

	void Update()
	{
		if (--m_Count == 0)
		{
			gameObject.SetActive(false);
		}
	}
}
