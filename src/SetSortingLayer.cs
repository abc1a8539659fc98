using UnityEngine;

/// <summary>
/// Applies a named sorting layer and an order within that layer to a renderer. It uses the object's
/// own Renderer when none is assigned, and also runs in the editor.
/// </summary>
[ExecuteInEditMode]
public class SetSortingLayer : MonoBehaviour 
{
    public Renderer MyRenderer;
    public string MySortingLayer;
    public int MySortingOrderInLayer;

    void Start()
    {
        if (MyRenderer == null)
            MyRenderer = GetComponent<Renderer>();

        SetLayer();
    }

    public void SetLayer()
    {
        if (MyRenderer == null)
            MyRenderer = GetComponent<Renderer>();

        MyRenderer.sortingLayerName = MySortingLayer;
        MyRenderer.sortingOrder = MySortingOrderInLayer;
    }
}
