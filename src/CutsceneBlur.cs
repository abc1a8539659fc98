using UnityEngine;

/// <summary>
/// Pushes BlurSize into the renderer's shared material whenever the value is edited in the
/// inspector. Dividing by the screen size turns a pixel count into screen-fraction offsets.
/// </summary>
public class CutsceneBlur : MonoBehaviour
{
    public float BlurSize = 1.0f;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    void OnValidate()
    {
        // sharedMaterial changes the material asset itself, so every renderer using it is
        // affected.
        Material material = GetComponent<Renderer>().sharedMaterial;
        material.SetVector("offsets", new Vector4(BlurSize / Screen.width, 0, 0, 0));
        material.SetVector("offsets", new Vector4(0, BlurSize / Screen.height, 0, 0));
    }
}
