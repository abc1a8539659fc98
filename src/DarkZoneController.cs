using UnityEngine;

/// <summary>
/// Adds this object to the dark-zone renderer's draw list while it is enabled, and takes it off
/// when disabled or destroyed.
/// </summary>
[ExecuteInEditMode]
public class DarkZoneController : MonoBehaviour
{
    void Start()
    {
        // Start repeats the OnEnable call in case the renderer's instance was not set when
        // OnEnable ran. The renderer ignores duplicates.
        Show();
    }

    void OnEnable()
    {
        Show();
    }

    void OnDisable()
    {
        Hide();
    }

    void OnDestroy()
    {
        Hide();
    }

	public void Show()
	{
        DarkZoneRenderer.Add(gameObject);
	}

    public void Hide()
    {
        DarkZoneRenderer.Rem(gameObject);
    }
}
