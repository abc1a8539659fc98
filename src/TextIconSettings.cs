/*
 * Holds a per-icon scale and offset for an Image placed under a LocalizedText. Editing either
 * value in the inspector marks the parent text's vertices dirty so that its mesh is rebuilt.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class TextIconSettings : MonoBehaviour
{
    [SerializeField]
    private Vector2 m_Scale = Vector2.one;
    [SerializeField]
    private Vector2 m_Offset = Vector2.zero;

    public Vector2 scale {
        get { return m_Scale; }
    }

    public Vector2 offset {
        get { return m_Offset; }
    }

    void OnValidate()
    {
        var text = GetComponentInParent<LocalizedText>();
        if (text) {
            text.SetVerticesDirty();
        }
    }
}
