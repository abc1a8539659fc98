/*
 * Scrolls the attached ScrollRect vertically with the right stick unless the right trigger is
 * held. The normalized position is turned into a pixel offset, the stick value times scrollSpeed
 * is added, and the result is turned back and clamped to 0..1. The view then eases toward that
 * target.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class ScrollByStick : MonoBehaviour
{
    private ScrollRect m_ScrollRect;
    private RectTransform m_RectTransform;
    private RectTransform m_ContentRectTransform;
    private RectTransform m_SelectedRectTransform;

    public float scrollSpeed = 70f;

    private void Awake()
    {
        m_ScrollRect = GetComponent<ScrollRect>();
        m_RectTransform = GetComponent<RectTransform>();
        m_ContentRectTransform = m_ScrollRect.content;
    }

    private void Update()
    {
        if (InputService.action.RightStickY && !InputService.action.RightTrigger)
        {
            var move = InputService.action.RightStickY;
            // Scrollable distance in pixels: content 1000 high in a 400-high viewport gives 600.
            double scroll_height = (m_ContentRectTransform.rect.height - m_RectTransform.rect.height);
            double calculatedAbsolutePosY = m_ScrollRect.normalizedPosition.y * scroll_height;

            // Continuing the example at normalized 0.5: 300 + 1 × 70 = 370, which normalizes to
            // about 0.617.
            double calculateStep = calculatedAbsolutePosY + (float)move * scrollSpeed;
            double normalizedStep = calculateStep / scroll_height;
            if (normalizedStep > 1) {
                normalizedStep = 1;
            }
            if (normalizedStep < 0) {
                normalizedStep = 0;
            }

            // The factor uses unscaled time, so scrolling works while the game is paused. At 60
            // fps it is about 1.17, which Lerp clamps, so the view reaches the target at once. The
            // x position is forced to 0.
            m_ScrollRect.normalizedPosition = Vector2.Lerp ( m_ScrollRect.normalizedPosition, new Vector2(0f, (float)normalizedStep), scrollSpeed * Time.unscaledDeltaTime );
        }
    }
}
