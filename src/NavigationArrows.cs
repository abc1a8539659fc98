/*
 * Shows the arrows object while the left trigger is held and no GUI is active, placing it at the
 * screen projection of a point one unit right of and above the player. It is hidden only when the
 * trigger is released.
 */
using UnityEngine;
using Collider = UnityEngine.Collider;

public class NavigationArrows : MonoBehaviour
{
    public GameObject m_Arrows;
    private bool m_Shown;

    private Vector3 m_Delta;

    private void Start()
    {
        // World-space offset from the player's position to the arrows' anchor.
        m_Delta = new Vector3(1, 1, 0);
    }

    private void Update()
    {
        // If a GUI opens while the trigger is held, the arrows stay where they were until the
        // trigger is released.
        if(InputService.action.LeftTrigger && !GuiManager.instance.IsActivated())
        {
            m_Arrows.SetActive(true);

            var point = Camera.main.WorldToScreenPoint(Player.instance.transform.position + m_Delta);
            m_Arrows.transform.position = new Vector3(point.x, point.y, 0);
        }
        else if(InputService.action.LeftTrigger.WasReleased)
        {
            m_Arrows.SetActive(false);
        }
    }
}
