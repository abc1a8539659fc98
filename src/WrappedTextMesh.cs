/*
 * Word-wraps the text of the TextMesh beside it: FitToWidth breaks each line of TextMesh.text
 * between words so that no line is longer than m_LineLength characters (a longer word keeps a
 * line of its own). Callers run it after each change of the text.
 */
using System.Text;
using UnityEngine;

[RequireComponent(typeof(TextMesh))]
public class WrappedTextMesh : MonoBehaviour
{
    public int m_LineLength = 40;

    public void FitToWidth()
    {
        TextMesh textMesh = GetComponent<TextMesh>();
        if (textMesh == null || string.IsNullOrEmpty(textMesh.text))
        {
            return;
        }

        StringBuilder result = new StringBuilder();
        string[] lines = textMesh.text.Split('\n');
        for (int i = 0; i < lines.Length; i++)
        {
            if (i > 0) result.Append('\n');

            int lineLength = 0;
            foreach (string word in lines[i].Split(' '))
            {
                if (lineLength > 0 && lineLength + 1 + word.Length > m_LineLength)
                {
                    result.Append('\n');
                    lineLength = 0;
                }
                else if (lineLength > 0)
                {
                    result.Append(' ');
                    lineLength++;
                }
                result.Append(word);
                lineLength += word.Length;
            }
        }
        textMesh.text = result.ToString();
    }
}
