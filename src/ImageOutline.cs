/*
 * Outline for a UI Image that, on start, swaps the image's material for a copy using a blur-mask
 * shader sized to the image's rect.
 */
using UnityEngine;

using UnityEngine.UI;

public class ImageOutline : Outline
{
	protected override void Start()
	{
		base.Start();

		Image img = this.GetComponent<Image>();
		Material mat = new Material(img.material);
		mat.shader = Shader.Find("GUI/Image Mask Blur");
		mat.name = "mask_material";
		mat.SetVector("_Size", new Vector4(img.rectTransform.sizeDelta.x, img.rectTransform.sizeDelta.y, 0.0f, 0.0f));
		img.material = mat;
	}

	void Update() {}
}
