/*
 * One page of a tabbed panel. Selecting a page deselects its selected sibling pages (the other
 * TabPages on children of the same parent), shows its content and raises OnSelected; deselecting
 * a selected page hides its content and raises OnDeselected. m_Button is the tab's button, whose
 * click handler is OnButtonClick; m_Badge is the tab's unread badge and may be null.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class TabPage : MonoBehaviour
{
    [Serializable]
    public class TabPageEvent : UnityEvent<TabPage>
    {
    }

    public Badge m_Badge;
    public Button m_Button;
    public GameObject m_Content;

    public TabPageEvent OnSelected = new TabPageEvent();
    public TabPageEvent OnDeselected = new TabPageEvent();

    private bool m_Selected;

    void Awake()
    {
        m_Selected = m_Content != null && m_Content.activeSelf;
    }

    public void SetSelected(bool selected = true)
    {
        if (selected)
        {
            if (transform.parent != null)
            {
                foreach (Transform sibling in transform.parent)
                {
                    TabPage page = sibling.GetComponent<TabPage>();
                    if (page != null && page != this && page.m_Selected)
                    {
                        page.SetSelected(false);
                    }
                }
            }

            m_Selected = true;
            if (m_Content != null) m_Content.SetActive(true);
            OnSelected.Invoke(this);
        }
        else if (m_Selected)
        {
            m_Selected = false;
            if (m_Content != null) m_Content.SetActive(false);
            OnDeselected.Invoke(this);
        }
    }

    public void OnButtonClick()
    {
        SetSelected();
    }
}
