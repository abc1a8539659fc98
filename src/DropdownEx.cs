/*
 * A drop-down list of text options. value is the index of the chosen option: setting it clamps it
 * to the options, shows that option's text in captionText and raises onValueChanged when it
 * changed. Options are equal when their texts are equal, so callers can skip duplicates with
 * options.Contains.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DropdownEx : Selectable
{
    [Serializable]
    public class OptionData
    {
        public string text;

        public OptionData(string text)
        {
            this.text = text;
        }

        public override bool Equals(object obj)
        {
            OptionData other = obj as OptionData;
            return other != null && text == other.text;
        }

        public override int GetHashCode()
        {
            return text != null ? text.GetHashCode() : 0;
        }
    }

    [Serializable]
    public class DropdownEvent : UnityEvent<int>
    {
    }

    public Text m_CaptionText;
    public List<OptionData> m_Options = new List<OptionData>();
    public DropdownEvent onValueChanged = new DropdownEvent();

    private int m_Value;

    public List<OptionData> options
    {
        get { return m_Options; }
        set
        {
            m_Options = value;
            RefreshCaption();
        }
    }

    public Text captionText
    {
        get { return m_CaptionText; }
        set
        {
            m_CaptionText = value;
            RefreshCaption();
        }
    }

    public int value
    {
        get { return m_Value; }
        set
        {
            int newValue = Mathf.Clamp(value, 0, Mathf.Max(0, m_Options.Count - 1));
            bool changed = newValue != m_Value;
            m_Value = newValue;
            RefreshCaption();
            if (changed)
            {
                onValueChanged.Invoke(m_Value);
            }
        }
    }

    private void RefreshCaption()
    {
        if (m_CaptionText != null && m_Value < m_Options.Count)
        {
            m_CaptionText.text = m_Options[m_Value].text;
        }
    }
}
