/*
 * Sets the attached TextMesh once in Start from the serialized text via LC.T, then refits its
 * width if a WrappedTextMesh is present; later language changes do not update it.
 */
using UnityEngine;

[RequireComponent(typeof(TextMesh))]
public class LocalizedTextMesh : MonoBehaviour
{
    [SerializeField]
    private string Text;
    [SerializeField]
    private bool LocalizeAll = false;

    void Start()
    {
        var t = GetComponent<TextMesh>();

        t.text = LC.T(Text, LocalizeAll);

        var wtm = GetComponent<WrappedTextMesh>();
        if (wtm) {
            wtm.FitToWidth();
        }

    }
}
