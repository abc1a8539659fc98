/*
 * Drives a loading bar and rotates hint texts. SetProgress maps a 0 to 1 value to a bar width, and
 * a coroutine started on enable shows a random hint every HintTime seconds.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class LoadingScreen : MonoBehaviour
{
    public Image Progress;
    public Text HintText;

    public int[] HintsStrings;
    public float MinWidth = 100;
    public float MaxWidth = 980;
    public int HintTime = 5;

    private List<int> m_StringsToShow = new List<int>();

    System.Random m_Random = new System.Random();

    public void SetProgress(float value)
    {
        // Example with the default widths: a value of 0.5 gives 100 + 0.5 * 880 = 540, and a value
        // of 1.2 gives 1156, which is clamped to 980.
        float width = Mathf.Clamp(MinWidth + value * (MaxWidth - MinWidth), MinWidth, MaxWidth);

        Progress.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
    }

    void OnEnable()
    {
        StartCoroutine(NextHint());
    }

    IEnumerator NextHint()
    {
        while (true)
        {
            // The list is refilled only when empty, so every hint appears once, in random order,
            // before any hint repeats.
            if (m_StringsToShow.Count == 0)
            {
                m_StringsToShow.AddRange(HintsStrings);
            }

            int index = m_Random.Next(m_StringsToShow.Count);
            // The hint id is written with a $ prefix rather than as resolved text.
            HintText.text = "$" + m_StringsToShow[index];
            m_StringsToShow.RemoveAt(index);

            yield return new WaitForSeconds(HintTime);
        }
    }
}
