/*
 * Instantiates a prefab under the scene interface root on Init, moves it each frame to this
 * object's screen point from the main camera, and destroys it along with this object.
 */
using UnityEngine;

public class GuiBinder : MonoBehaviour
{
    public GameObject m_GuiPrefab;

    public GameObject gui { get; private set; }

    public void Init()
    {
        if (gui == null && m_GuiPrefab != null)
        {
            gui = Instantiate(m_GuiPrefab);
            gui.transform.parent = SceneGui.instance.transform;
            gui.transform.localScale = new Vector3(1f, 1f, 1f);
            // The first sibling draws behind its later siblings.
            gui.transform.SetAsFirstSibling();
        }
    }

    public void DestroyGui()
    {
        if (gui != null)
        {
            Destroy(gui);
            gui = null;
        }
    }

    private void Update()
    {
        if (gui != null)
        {
            gui.transform.position = Camera.main.WorldToScreenPoint(transform.position);
        }
    }

    private void OnDestroy()
    {
        DestroyGui();
    }
}
