/*
 * Shifts a UI rect sideways by a safe-area inset picked from landscape orientation and
 * per-orientation flags, turning the inset into an anchor fraction of the parent's width. A
 * coroutine polls orientation every half second and reapplies on change. GetSafeArea returns a
 * zero vector, so NeedPrceed is false and any shift computed is zero.
 */
using System.Collections;

using UnityEngine;

public class SafeAreaItem : MonoBehaviour
{
    public bool m_LandscapeLeftSafeLeft;
    public bool m_LandscapeLeftSafeRight;
    public bool m_LandscapeRightSafeLeft;
    public bool m_LandscapeRightSafeRight;

    private const float m_OrientationCheckTimeout = 0.5f;

    private RectTransform m_RectTransform;
    private ScreenOrientation m_CurOrientation;
    private Vector2 m_CurAnchor = new Vector2();

    private bool NeedPrceed()
    {
        var safeArea = GetSafeArea();
        return (
            safeArea.x != 0
            || safeArea.y != 0
            || safeArea.z != 0
            || safeArea.w != 0
        ) && (
            m_LandscapeLeftSafeLeft
            || m_LandscapeLeftSafeRight
            || m_LandscapeRightSafeLeft
            || m_LandscapeRightSafeRight
        );
    }

    private void SetSafeArea(Vector4 safeArea)
    {
        // An inactive item keeps the offset it already has.
        if (!isActiveAndEnabled)
        {
            return;
        }

        // The previous offset is removed first so repeated calls do not add up; m_CurAnchor always
        // holds the offset currently applied.
        m_RectTransform.anchorMin -= m_CurAnchor;
        m_RectTransform.anchorMax -= m_CurAnchor;

        m_CurAnchor = new Vector2();

        if (Screen.orientation == ScreenOrientation.LandscapeLeft)
        {
            if (m_LandscapeLeftSafeLeft)
            {
                m_CurAnchor.x = safeArea.x;
            }

            // If both flags for an orientation are set, the right inset wins because it is
            // assigned last; it is negated so the rect moves left.
            if (m_LandscapeLeftSafeRight)
            {
                m_CurAnchor.x = -(safeArea.z);
            }
        }
        if (Screen.orientation == ScreenOrientation.LandscapeRight)
        {
            if (m_LandscapeRightSafeLeft)
            {
                m_CurAnchor.x = safeArea.x;
            }

            if (m_LandscapeRightSafeRight)
            {
                m_CurAnchor.x = -(safeArea.z);
            }
        }

        RectTransform parentRect = m_RectTransform.parent.GetComponent<RectTransform>();
        // An inset of 40 in a parent 800 wide becomes 0.05, added to both anchors so the rect
        // moves without resizing.
        m_CurAnchor /= parentRect.sizeDelta.x;

        m_RectTransform.anchorMin += m_CurAnchor;
        m_RectTransform.anchorMax += m_CurAnchor;
    }

    private void OnEnable()
    {
    }

    private void OnDisable()
    {
    }

    private Vector4 GetSafeArea()
    {
        return new Vector4();
    }

    private IEnumerator DetectOrientationChanged()
    {
        while (isActiveAndEnabled)
        {
            if (Screen.orientation != m_CurOrientation)
            {
                m_CurOrientation = Screen.orientation;
                SetSafeArea(GetSafeArea());
            }

            yield return new WaitForSeconds(m_OrientationCheckTimeout);
        }
    }
}
