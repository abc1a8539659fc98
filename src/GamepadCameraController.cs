/*
 * Moves a gamepad focus between interaction colliders with the D-pad. Each new D-pad press looks
 * for the nearest collider on the pressed side of the current object and falls back to the
 * opposite side. The chosen collider is passed to InteractionArea, and the RTS camera is smoothed
 * to the player's anchor. m_SelectedObject is the reference point for every distance and direction
 * test, and Deselect resets it to the player.
 */
using UnityEngine;
using InControl;
using System.Linq;


public class GamepadCameraController : MonoBehaviour
{
    // initial selected object
    public int m_NpcNumber;
    /// <summary>
    /// While this is null, InDirection rejects every collider, so SelectD finds nothing and changes
    /// nothing.
    /// </summary>
    public Transform m_SelectedObject;

    #region Singleton

    /// <summary>
    /// Set in Start, so scripts that read it before this Start has run see null.
    /// </summary>
    public static GamepadCameraController instance { get; private set; }

    #endregion

    #region MonoBehaviour

    private void Start()
    {
        instance = this;
    }

    /// <summary>
    /// Latch: true while the D-pad is held after a selection, so holding it selects only once.
    /// </summary>
    private bool m_Selected;

    private void LateUpdate()
    {
        // D-pad input is ignored while GuiManager reports itself active.
        if (InputService.action.DPad && !GuiManager.instance.IsActivated())
        {
            if (m_Selected)
            {
                return;
            }

            var dPadX = InputService.action.DPadX;
            var dPadY = InputService.action.DPadY;
            m_Selected = true;
            SelectD(new Vector2(dPadX, dPadY));
        }
        else if (!InputService.action.DPad)
        {
            // Releasing the D-pad reopens the latch; holding it while the GUI is active leaves the
            // latch unchanged.
            m_Selected = false;
        }
    }

    #endregion

    /// <summary>
    /// World-space distance to the current selection, used as a sort key.
    /// </summary>
    float Nearest(Transform t)
    {
        Vector3 objPos = m_SelectedObject.transform.position;
        return Vector3.Distance(t.position, objPos);
    }

    /// <summary>
    /// Negated so that an ascending OrderBy puts the farthest object first.
    /// </summary>
    float Farthest(Transform t)
    {
        return -this.Nearest(t);
    }

    /// <summary>
    /// Casts from the camera through _pos, hitting only layers in the player's Mask.
    /// </summary>
    static bool LeftRaycast(out RaycastHit _hit, Vector3 _pos)
    {
        var rayDirection = _pos - Camera.main.transform.position;
        return Physics.Raycast(Camera.main.transform.position, rayDirection, out _hit, Mathf.Infinity,
            BehaviourSingleton<Player>.instance.Mask.value);
    }

    /// <summary>
    /// Both positions are projected to the screen; aim works out to _dir itself, so the test is
    /// whether the target lies within 68° of _dir. For example, with _dir (1,0), a target up and to
    /// the right at 45° passes, and one straight up at 90° fails.
    /// </summary>
    public bool InAngle(Transform _transform, Vector2 _dir)
    {
        if (!m_SelectedObject)
        {
            return false;
        }

        var objectPos = (Vector2) Camera.main.WorldToScreenPoint(m_SelectedObject.transform.position);
        var targetPos = (Vector2) Camera.main.WorldToScreenPoint(_transform.position);
        var aimPoint = objectPos + _dir;
        var aim = aimPoint - objectPos;
        var toTarget = targetPos - objectPos;
        return Vector2.Angle(aim, toTarget) <= 68f;
    }

    public bool InAngle(Npc _npc, Vector2 _dir)
    {
        return this.InAngle(_npc.transform, _dir);
    }

    /// <summary>
    /// Compares one world axis only: x for horizontal directions, otherwise world y. At equal
    /// positions the target counts as being on the positive side, because that side uses &gt;= and
    /// the negative side uses &lt;. The current selection itself is excluded.
    /// </summary>
    private bool InDirection(Transform _transform, Vector2 _dir)
    {
        if (!m_SelectedObject || m_SelectedObject == _transform)
        {
            return false;
        }

        var horizontal = _dir.x != 0f;
        var isPositive = horizontal ? _dir.x > 0f : _dir.y > 0f;

        var axisPositions = new Vector2(horizontal ? _transform.position.x : _transform.position.y,
            horizontal ? m_SelectedObject.position.x : m_SelectedObject.position.y);

        return isPositive
            ? axisPositions.x >= axisPositions.y
            : axisPositions.x < axisPositions.y;
    }

    public Transform FindNearestObject(Vector2 _dir)
    {
        var horizontal = _dir.x != 0f;
        // The horizontal flag picks which colliders InteractionArea returns; objs is a lazy query
        // that is enumerated again for the fallback.
        var objs = InteractionArea.instance.GetColliders(horizontal).Select(c => c.transform);

        Transform nearest =
                objs.Where(t => InDirection(t, _dir))
                .OrderBy(t => Nearest(t))
                .FirstOrDefault();

        // If nothing lies on the pressed side, the search turns to the opposite side: horizontally
        // it takes the farthest object there, wrapping to the far end, and vertically the nearest.
        if (nearest == null)
        {
            nearest = objs.Where(t => InDirection(t, -_dir))
                .OrderBy(t => horizontal ? Farthest(t) : Nearest(t))
                .FirstOrDefault();
        }
        return nearest;
    }

    public void SelectD(Vector2 _dir)
    {
        var nearest = this.FindNearestObject(_dir);
        // If nothing is found, the selection stays unchanged.
        if (nearest)
        {
            m_SelectedObject = nearest;
            // The camera moves to the player's Anchor, not to the selected object.
            RTSCameraController.instance.SmoothToTarget(BehaviourSingleton<Player>.instance.Anchor);
            InteractionArea.instance.SelectManually(m_SelectedObject.GetComponent<Collider>());
        }
    }

    public void Deselect()
    {
        m_SelectedObject = BehaviourSingleton<Player>.instance.transform;
    }
}
