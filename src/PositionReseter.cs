/*
 * Each time it is enabled, moves every listed RectTransform back to its parent's origin.
 */
using UnityEngine;

public class PositionReseter : MonoBehaviour
{
	public RectTransform[] ResetTransforms;

	void OnEnable()
	{
		if (ResetTransforms != null)
		{
			foreach (var rectTransform in ResetTransforms)
			{
				rectTransform.localPosition = Vector3.zero;
			}
		}
	}
}
