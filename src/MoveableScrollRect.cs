/*
 * Scrolls a ScrollRect so a given RectTransform comes into view, either instantly or by
 * interpolating normalizedPosition over time. Awake caches the content and the ScrollRect's own
 * RectTransform, which serves as the viewport, so centering must not run before Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class MoveableScrollRect : MonoBehaviour
{
	public ScrollRect m_ScrollRect;

	private RectTransform m_Content;
	private RectTransform m_MaskTransform;

	private void Awake()
	{
		m_Content = m_ScrollRect.content;
		m_MaskTransform = m_ScrollRect.GetComponent<RectTransform>();
	}

	private void Update()
	{
	}

	public void CenterOnItem(MonoBehaviour target)
	{
		var rectTarget = target.GetComponent<RectTransform>();
		if(rectTarget)
		{
			CenterOnItem(rectTarget);
		}
	}

	public void CenterOnItem(RectTransform target)
	{
		m_ScrollRect.normalizedPosition = GetNormalizedPosition(target);
	}

	/// <summary>
	/// Must be started as a coroutine. It uses unscaled time, so it still runs when Time.timeScale
	/// is 0. Vector2.Lerp clamps t, so an overshoot on the last frame lands exactly on end. A
	/// duration of 0 or less leaves the position unchanged.
	/// </summary>
	public System.Collections.IEnumerator CenterOnItemSmooth(RectTransform target, float duration)
	{
		Vector2 start = m_ScrollRect.normalizedPosition;
		Vector2 end = GetNormalizedPosition(target);
		float elapsedTime = 0.0f;

		while (elapsedTime < duration)
		{
			elapsedTime += Time.unscaledDeltaTime;
			m_ScrollRect.normalizedPosition = Vector2.Lerp(start, end, elapsedTime / duration);
			yield return null;
		}
	}

	private Vector2 GetNormalizedPosition(RectTransform target)
	{
		// Half the viewport size is what the item offset is measured against.
		Vector2 viewport = m_MaskTransform.rect.size * 0.5f;
		Vector2 content = m_Content.rect.size;

		Vector3 itemPos = m_Content.InverseTransformPoint(target.position);

		itemPos += new Vector3(target.rect.size.x, target.rect.size.y, 0) * 0.25f;

		Vector2 normalized = new Vector2(
			Mathf.Clamp01(itemPos.x / (content.x - viewport.x)),
			1 - Mathf.Clamp01(itemPos.y / (-content.y - (-viewport.y))));

		Vector2 additional = new Vector2(viewport.x / content.x, viewport.y / content.y);

		normalized.x -= (1 - normalized.x) * additional.x;
		normalized.y += normalized.y * additional.y;

		normalized.x = Mathf.Clamp01(normalized.x);
		normalized.y = Mathf.Clamp01(normalized.y);

		return normalized;
	}
}
