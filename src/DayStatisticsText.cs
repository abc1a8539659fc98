/*
 * Shows one statistic in a Text component, taken from a value delegate, with an optional tooltip
 * built from a lines delegate. Init must run first, because it caches the Text and both delegates
 * that UpdateState uses. With updateValues set, Update refreshes the text every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class DayStatisticsText : MonoBehaviour {
    public delegate string GetValueDelegate();

    public delegate string[] GetValuesDelegate();

    public ToolTip m_ToolTip;
    public int CharCount;

    private Text m_Text;

    private GetValueDelegate m_GetValue;
    private GetValuesDelegate m_GetValues;

    private bool m_UpdateValues;

    private void Start()
    {

    }

    public void Init(GetValueDelegate getValue, GetValuesDelegate getValues, bool updateValues)
    {
        m_Text = GetComponent<Text>();
        m_GetValue = getValue;
        m_GetValues = getValues;
        m_UpdateValues = updateValues;
        UpdateState();
    }

    public void UpdateState() {
        // m_GetValue is required; it is invoked without a null check.
        m_Text.text = m_GetValue.Invoke();

        // The tooltip is hidden first, so it stays hidden when there are no lines.
        if (m_ToolTip != null)
            m_ToolTip.gameObject.SetActive(false);

        if (m_GetValues == null) {
            return;
        }

        string[] values = m_GetValues.Invoke();

        if (values.Length == 0) {
            return;
        }

        if (m_ToolTip != null) {
            // Lines are joined with newlines and none follows the last, so ["a","b"] gives "a\nb".
            // Empty arrays return earlier, so the tooltip is always shown here.
            int i = 0;
            m_ToolTip.text = string.Empty;
            foreach (string value in values)
            {
                m_ToolTip.text += value;
                if (i >= 0 && i < values.Length - 1)
                    m_ToolTip.text += "\n";
                i++;
            }
            if (i > 0)
                m_ToolTip.gameObject.SetActive(true);
        }
    }

    private void Update()
    {
        // Before Init this flag is false, so Update does nothing.
        if (m_UpdateValues)
            UpdateState();
    }
}
