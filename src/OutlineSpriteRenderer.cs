/*
 * Draws a pulsing outline on the camera image. Effects register through Add and Rem, and pointer
 * handlers set one selected object through Select and Unselect; each change only sets
 * m_NeedRefresh. OnPreRender then rebuilds the command buffer once, and OnRenderImage executes it
 * and applies the outline material in two passes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

[RequireComponent(typeof(Camera))]
[ExecuteInEditMode]
public class OutlineSpriteRenderer : MonoBehaviour
{
	private static readonly int m_MaskMaterialsSize = 10;

	/// <summary>
	/// Awake sets this, so the camera woken last owns it. Static calls made while it is null do
	/// nothing.
	/// </summary>
	public static OutlineSpriteRenderer instance
	{
		get;
		private set;
	}

	public static void Select(GameObject _obj)
	{
		if (OutlineSpriteRenderer.instance)
		{
			OutlineSpriteRenderer.instance.SelectObject(_obj);
		}
	}

	public static void Unselect(GameObject _obj)
	{
		if (OutlineSpriteRenderer.instance)
		{
			OutlineSpriteRenderer.instance.UnselectObject(_obj);
		}
	}

	public static void Add(OutlineSpriteEffect _obj)
	{
		if (OutlineSpriteRenderer.instance)
		{
			OutlineSpriteRenderer.instance.AddObj(_obj);
		}
	}

	public static void Rem(OutlineSpriteEffect _obj)
	{
		if (OutlineSpriteRenderer.instance)
		{
			OutlineSpriteRenderer.instance.RemObj(_obj);
		}
	}

	private void SelectObject(GameObject _obj)
	{
		this.m_SelectedObject = _obj;
		this.m_NeedRefresh = true;
	}

	/// <summary>
	/// Clears the selection no matter which object is passed.
	/// </summary>
	private void UnselectObject(GameObject _obj)
	{
		this.m_SelectedObject = null;
		this.m_NeedRefresh = true;
	}

	private void AddObj(OutlineSpriteEffect _obj)
	{
		if (this.m_Objects.Contains(_obj))
		{
			return;
		}
		this.m_Objects.Add(_obj);
		this.m_NeedRefresh = true;
	}

	private void RemObj(OutlineSpriteEffect _obj)
	{
		// Flags a rebuild only if the effect was actually listed, and keeps any rebuild already
		// pending.
		this.m_NeedRefresh = (this.m_Objects.Remove(_obj) || this.m_NeedRefresh);
	}

	public CommandBuffer CommandBuffer
	{
		get;
		private set;
	}

	private void Awake()
	{
		OutlineSpriteRenderer.instance = this;
	}

	/// <summary>
	/// Moves m_CurrentTime back and forth between 0 and Seconds on unscaled time, so the pulse
	/// keeps running at time scale zero. With Seconds 2, a time of 1 gives the midpoint between
	/// ColorMin and ColorMax.
	/// </summary>
	private void Update()
	{
		if (this.m_OutlineMaterial != null)
		{
			if (this.m_CurrentTime < 0f)
			{
				this.m_CurrentTime = 0f;
				this.m_Direction = 1;
			}
			else if (this.m_CurrentTime > this.Seconds)
			{
				this.m_CurrentTime = this.Seconds;
				this.m_Direction = -1;
			}
			this.m_CurrentTime += Time.unscaledDeltaTime * (float)this.m_Direction;
			this.m_OutlineMaterial.SetColor("_SelectionColor", Color.Lerp(this.ColorMin, this.ColorMax, this.m_CurrentTime / this.Seconds));
		}
	}

	[ImageEffectOpaque]
	private void OnRenderImage(RenderTexture src, RenderTexture dest)
	{
		// If no buffer has been built yet, or there is nothing to outline, the frame is copied
		// through unchanged.
		if (this.CommandBuffer == null || (this.m_Objects.Count == 0 && this.m_SelectedObject == null))
		{
			Graphics.Blit(src, dest);
		}
		else
		{
			if (!this.m_OutlineMaterial)
			{
				this.m_OutlineMaterial = new Material(this.OutlineShader);
			}
			Graphics.Blit(src, dest);
			Graphics.ExecuteCommandBuffer(this.CommandBuffer);
			RenderTexture temporary = RenderTexture.GetTemporary(-1, -1);
			this.m_OutlineMaterial.SetColor("_Color", this.Color);
			// Offsets are in UV units: BlurSize 1 on a 1920-pixel-wide screen gives 1/1920, which
			// is one pixel.
			this.m_OutlineMaterial.SetVector("offsets", new Vector4(this.BlurSize / (float)Screen.width, 0f, 0f, 0f));
			Graphics.Blit(src, temporary, this.m_OutlineMaterial, 0);
			this.m_OutlineMaterial.SetVector("offsets", new Vector4(0f, this.BlurSize / (float)Screen.height, 0f, 0f));
			Graphics.Blit(temporary, dest, this.m_OutlineMaterial, 1);
			RenderTexture.ReleaseTemporary(temporary);
		}
	}

	private bool IsValidLayer(GameObject _obj)
	{
		// The mask must equal the object's single layer bit. Layer 8 is 256, so a mask of 256
		// matches, but a mask holding 256 and 512 matches nothing.
		return 1 << _obj.layer == this.SelectionMask.value;
	}

	private void Refresh()
	{
		if (this.CommandBuffer == null)
		{
			this.CommandBuffer = new CommandBuffer();
			this.CommandBuffer.name = "OutlineEffect";
		}
		else
		{
			this.CommandBuffer.Clear();
		}
		CommandBuffer commandBuffer = this.CommandBuffer;
		commandBuffer.SetRenderTarget(BuiltinRenderTextureType.CameraTarget);
		// Clears colour to black and keeps depth.
		commandBuffer.ClearRenderTarget(false, true, Color.black);
		commandBuffer.SetGlobalFloat("_SkeletonMask", 1f);
		for (int i = 0; i < this.m_Objects.Count; i++)
		{
			Renderer[] renderes = this.m_Objects[i].GetRenderes();
			for (int j = 0; j < renderes.Length; j++)
			{
				Renderer renderer = renderes[j];
				// Draws each registered renderer with its own shared material, submesh 0 and
				// shader pass 2, while _SkeletonMask is 1.
				commandBuffer.DrawRenderer(renderer, renderer.sharedMaterial, 0, 2);
			}
		}
		commandBuffer.SetGlobalFloat("_SkeletonMask", 0f);
		if (this.m_SelectedObject != null)
		{
			// Ten mask materials are made on the first selection, and the array grows by one for
			// each extra textured slot. Each draw gets its own material because the buffer runs
			// later, so a shared material would carry only the last texture assigned.
			if (this.m_MaskMaterialsBuffer == null)
			{
				this.m_MaskMaterialsBuffer = new Material[OutlineSpriteRenderer.m_MaskMaterialsSize];
				for (int k = 0; k < OutlineSpriteRenderer.m_MaskMaterialsSize; k++)
				{
					this.m_MaskMaterialsBuffer[k] = new Material(this.GreenMaskShader);
				}
			}
			Renderer[] componentsInChildren = this.m_SelectedObject.GetComponentsInChildren<Renderer>();
			int bufferIndex = 0;
			commandBuffer.SetGlobalFloat("_Cutout", this.Cutout);
			for (int l = 0; l < componentsInChildren.Length; l++)
			{
				Renderer childRenderer = componentsInChildren[l];
				// Only enabled renderers on the selection layer are drawn, and only their slots
				// that have a main texture; m is passed as the submesh index.
				if (!(childRenderer == null) && childRenderer.enabled && this.IsValidLayer(childRenderer.gameObject))
				{
					for (int m = 0; m < childRenderer.sharedMaterials.Length; m++)
					{
						if (!(childRenderer.sharedMaterials[m] == null) && !(childRenderer.sharedMaterials[m].mainTexture == null))
						{
							if (bufferIndex == this.m_MaskMaterialsBuffer.Length)
							{
								Array.Resize(ref this.m_MaskMaterialsBuffer, bufferIndex + 1);
								this.m_MaskMaterialsBuffer[bufferIndex] = new Material(this.GreenMaskShader);
							}
							this.m_MaskMaterialsBuffer[bufferIndex].mainTexture = childRenderer.sharedMaterials[m].mainTexture;
							commandBuffer.DrawRenderer(childRenderer, this.m_MaskMaterialsBuffer[bufferIndex++], m);
						}
					}
				}
			}
		}
	}

	private void OnPreRender()
	{
		if (this.m_NeedRefresh)
		{
			this.m_NeedRefresh = false;
			this.Refresh();
		}
	}

	[Header("Selection Effect")]
	public LayerMask SelectionMask;

	public Shader OutlineShader;

	public Shader GreenMaskShader;

	private Material m_OutlineMaterial;

	public Color ColorMin;

	public Color ColorMax;

	public float Seconds;

	public Color Color;

	public float Cutout;

	public float BlurSize = 1f;

	private GameObject m_SelectedObject;

	private List<OutlineSpriteEffect> m_Objects = new List<OutlineSpriteEffect>();

	private Material[] m_MaskMaterialsBuffer;

	private float m_CurrentTime;

	private int m_Direction = 1;

	private bool m_NeedRefresh;
}
