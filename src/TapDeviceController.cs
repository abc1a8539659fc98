using UnityEngine;

/// <summary>
/// Switches all child objects on only while the counter is exactly zero, so they are hidden while
/// any Increase is not yet matched by a Decrease. The gizmo shows the "area" child in green at zero
/// and red otherwise.
/// </summary>
public class TapDeviceController : MonoBehaviour 
{
    int m_Count = 0;

    void Start()
    {
    }

    void Update()
    {
    
    }

    void Active(bool _active)
    {
        for (int i = 0; i < transform.childCount; ++i)
        {
            transform.GetChild(i).gameObject.SetActive(_active);
        }
    }

    public void Increase()
    {
        // From 0, Increase gives 1 and hides the children. A matching Decrease returns to 0 and
        // shows them.
        Active(++m_Count == 0);
    }

    public void Decrease()
    {
        Active(--m_Count == 0);
    }

    void OnDrawGizmos()
    {
        Gizmos.color = m_Count == 0 ? Color.green : Color.red;
        var area = transform.FindChild("area");
        Gizmos.DrawWireCube(area.position, area.localScale);
    }
}
