/*
 * Shows scroll arrows for the ScrollRect on the same object. They appear only while the content is
 * larger than the view along an axis, and each one hides when its end is reached. Overscrolled
 * positions are pulled back into the 0 to 1 range. Each axis is handled only when both of its
 * arrows are assigned.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class ScrollViewIndicator : MonoBehaviour
{
	const float eps = 0.0001f;
	ScrollRect scrollRect;
	RectTransform contentTransform;
	RectTransform scrollTransform;

	public GameObject ArrowUp;
	public GameObject ArrowDown;

	public GameObject ArrowLeft;
	public GameObject ArrowRight;

	void Start()
	{
		scrollRect = GetComponent< ScrollRect >();
		scrollTransform = GetComponent< RectTransform >();
		contentTransform = scrollRect.content;
	}
		
	void Update()
	{
		if( ArrowUp && ArrowDown )
		{
			if( contentTransform.rect.height > scrollTransform.rect.height )
			{
				float position = scrollRect.verticalNormalizedPosition;
				// Vertical position 0 is the bottom and 1 the top, so Down hides at the bottom;
				// eps keeps tiny float errors from leaving an arrow shown.
				ArrowDown.SetActive( position > eps );
				ArrowUp.SetActive( position < 1 - eps );
				// Written back only when out of range, e.g. -0.05 becomes 0, so in-range scrolling
				// is not disturbed.
				var clamped_position = Mathf.Clamp( position, 0f, 1f );
				if( !Mathf.Approximately( position, clamped_position ) )
				{
					scrollRect.verticalNormalizedPosition = clamped_position;
				}
			}
			else
			{
				ArrowDown.SetActive( false );
				ArrowUp.SetActive( false );
			}
		}

		if( ArrowLeft && ArrowRight )
		{
			if( contentTransform.rect.width > scrollTransform.rect.width )
			{
				float position = scrollRect.horizontalNormalizedPosition;
				// Horizontal position 0 is the left edge, so Left hides there and Right hides at
				// 1.
				ArrowLeft.SetActive( position > eps );
				ArrowRight.SetActive( position < 1 - eps );
				var clamped_position = Mathf.Clamp( position, 0f, 1f );
				if( !Mathf.Approximately( position, clamped_position ) )
				{
					scrollRect.horizontalNormalizedPosition = clamped_position;
				}
			}
			else
			{
				ArrowLeft.SetActive( false );
				ArrowRight.SetActive( false );
			}
		}
	}
}
