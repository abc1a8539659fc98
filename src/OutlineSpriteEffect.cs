/*
 * Registers its object with OutlineSpriteRenderer when enabled, or when it becomes visible while
 * active, and unregisters on becoming invisible, being disabled or being destroyed.
 */
using UnityEngine;
using UnityEngine.Rendering;

[ExecuteInEditMode]
public class OutlineSpriteEffect : MonoBehaviour
{
	public Renderer[] GetRenderes()
	{
		return base.GetComponentsInChildren<Renderer>();
	}

	private void Start()
	{
	}

	private void OnEnable()
	{
		OutlineSpriteRenderer.Add(this);
	}

	private void OnBecameVisible()
	{
		if (base.isActiveAndEnabled)
		{
			OutlineSpriteRenderer.Add(this);
		}
	}

	private void OnBecameInvisible()
	{
		OutlineSpriteRenderer.Rem(this);
	}

	private void OnDisable()
	{
		OutlineSpriteRenderer.Rem(this);
	}

	private void OnDestroy()
	{
		OutlineSpriteRenderer.Rem(this);
	}
}
