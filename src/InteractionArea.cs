/*
 * Picks which nearby object the gamepad player is targeting and keeps a floating icon over it.
 * Each Update, skipped while mouse input is active, clears the outlines from last frame's
 * candidates. It then collects tagged colliders with clear line of sight in a box around the
 * player, outlines them all, and targets the nearest unless manual mode is holding an explicitly
 * chosen object. LateUpdate projects a point above the current target into screen space to place
 * the icon. Other code reads candidates through GetColliders and GetCurrentObject and can pin a
 * target with SelectManually; an NPC entering this trigger ends manual mode.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class InteractionArea : MonoBehaviour
{
    /// <summary>
    /// The current target; null when nothing is targeted.
    /// </summary>
    private Collider m_Current;
    /// <summary>
    /// While true, the nearest-object rule is suspended and m_Current is kept for as long as it
    /// stays a candidate.
    /// </summary>
    private bool m_ManualMode;
    public RectTransform m_IconValue;
    public Transform m_Transform;
    public LayerMask InteractionMask;
    private Text m_ObjectName;
    /// <summary>
    /// Gates icon placement in LateUpdate; changed only by SelectObject under gamepad input.
    /// </summary>
    private bool m_Selected;
    private MeshFilter m_MeshFilter;

    /// <summary>
    /// Candidate list, rebuilt from scratch every Update.
    /// </summary>
    private readonly List<Collider> m_Colliders = new List<Collider>();
    /// <summary>
    /// Only colliders carrying one of these tags can become candidates.
    /// </summary>
    private readonly string[] ViewTags = { "NPC", "Poster", "Door", "Props", "Camera" };

    /// <summary>
    /// Assigned in Start, so it is null until the first Start runs and holds the last instance
    /// started.
    /// </summary>
    public static InteractionArea instance { get; private set; }

    private void Start()
    {
        instance = this;
        if (m_IconValue)
        {
            m_ObjectName = m_IconValue.FindChild("obj_name").GetComponent<Text>();
        }
    }

    private void Update()
    {
        if (InputService.IsMouse())
            return;

        // Removing outlines before rebuilding makes objects that left range or sight lose their
        // highlight.
        foreach (var col in m_Colliders)
        {
            Deselect(col);
        }

        m_Colliders.Clear();
        m_Colliders.AddRange(FindVisibleObjects());
        // Every candidate is outlined, not only the current target.
        Misc.Modify<Collider>(m_Colliders, col => Select(col));

        if (m_Colliders.Count != 0)
        {
            if (m_ManualMode)
            {
                // The pinned target has dropped out of range or sight, so manual mode ends and the
                // target is cleared.
                if (!m_Colliders.Contains(m_Current))
                {
                    ManualSelection(false);
                    DeselectCurrent();
                }
                else
                {
                    MoveButtonToObject();
                }
            }
            else
            {
                // The list is non-empty in this branch, so the nearest candidate is chosen afresh
                // each frame.
                var nearest = GetNearest();
                if (nearest)
                {
                    m_Current = nearest;
                    MoveButtonToObject();
                    SelectObject(true);
                }
                else
                {
                    DeselectCurrent();
                }
            }
        }
        else
        {
            DeselectCurrent();
        }
    }

    /// <summary>
    /// Removes the target's outline, hides the icon under gamepad input and forgets the target.
    /// </summary>
    private void DeselectCurrent()
    {
        if (m_Current)
        {
            Deselect(m_Current);
        }
        SelectObject(false);
        m_Current = null;
    }

    /// <summary>
    /// NPC-tagged colliders must have an Npc component that is both available and visible; every
    /// other tag passes.
    /// </summary>
    private static bool IsValidObject(Collider _collider)
    {
        if (_collider.CompareTag("NPC"))
        {
            var npc = _collider.GetComponent<Npc>();
            return npc.IsAvailable() && npc.IsVisible();
        }
        return true;
    }

    /// <summary>
    /// The box is centred 2 units above the player with half extents 3, 2, 5, so it spans 6 by 4 by
    /// 10 world units, axis-aligned. A collider counts as visible if the linecast from the player
    /// to 0.5 units above its pivot hits nothing, or hits that collider first. Triggers are
    /// included and only the Ignore Raycast layer is skipped. The query is lazy and runs when the
    /// caller enumerates it.
    /// </summary>
    private IEnumerable<Collider> FindVisibleObjects()
    {
        var colliders = Physics.OverlapBox(Player.instance.transform.position + new Vector3(0f, 2f, 0f), new Vector3(3f, 2f, 5f), Quaternion.identity, InteractionMask);
        return colliders.Where(o =>
        {
            if (!ViewTags.Contains(o.tag) || !IsValidObject(o))
                return false;

            RaycastHit hit;
            var hasHit = Physics.Linecast(Player.instance.transform.position, o.transform.position + new Vector3(0f, 0.5f, 0f), out hit, ~Physics.IgnoreRaycastLayer, QueryTriggerInteraction.Collide);
            return !hasHit || hit.collider == o;
        });
    }

    /// <summary>
    /// Editor aid: red cubes mark candidates and a blue line shows the sight line to the first one;
    /// it needs Player.instance to exist.
    /// </summary>
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        var colliders = FindVisibleObjects().ToArray();
        Misc.Modify<Collider>(colliders, col => Gizmos.DrawCube(col.transform.position, Vector3.one / 2f));

        if (colliders.Any())
        {
            Gizmos.color = Color.blue;
            Gizmos.DrawLine(Player.instance.transform.position, colliders[0].transform.position + new Vector3(0f, 0.5f, 0f));
        }
    }

    public void ManualSelection(bool _status)
    {
        m_ManualMode = _status;
    }

    /// <summary>
    /// Touching any collider with an Npc component ends manual mode, so the next Update returns to
    /// nearest-object targeting.
    /// </summary>
    private void OnTriggerEnter(Collider _collider)
    {
        if (_collider.GetComponent<Npc>())
        {
            m_ManualMode = false;
        }
    }

    /// <summary>
    /// Pins the given collider as the target; Update keeps it only while it remains a candidate.
    /// </summary>
    public void SelectManually(Collider _collider)
    {
        m_ManualMode = true;
        m_Current = _collider;
        MoveButtonToObject();
        SelectObject(true);
    }

    /// <summary>
    /// Outlines the first SelectableBehaviour in the collider or its children; a destroyed collider
    /// is skipped.
    /// </summary>
    private static void Select(Collider _collider)
    {
        if (!_collider)
            return;

        var selectable = _collider.GetComponentInChildren<SelectableBehaviour>();
        if (selectable)
        {
            selectable.Select();
        }
    }

    /// <summary>
    /// Needs m_Current to be set. NPCs get their name shown through IconsLayer. Other objects with
    /// SearchableProps get a localized label, otherwise the label stays empty.
    /// </summary>
    public void MoveButtonToObject()
    {
        IconsLayer.instance.HideNpcName();
        m_Transform = m_Current.transform;
        m_MeshFilter = m_Current.GetComponentInChildren<MeshFilter>();

        if (m_ObjectName)
        {
            m_ObjectName.text = string.Empty;
        }

        if (m_Transform.CompareTag("NPC"))
        {
            IconsLayer.instance.ShowNpcName(m_Transform.GetComponentInChildren<Npc>());
        }
        else
        {
            var props = m_Current.gameObject.GetComponent<SearchableProps>();
            if (props && m_ObjectName)
            {
                m_ObjectName.text = LC.T(props.GetName(), false);
            }
        }
    }

    /// <summary>
    /// Re-anchors the icon to another transform without changing m_Current or the label.
    /// </summary>
    public void MoveButtonToObject(Transform _object)
    {
        m_Transform = _object.transform;
        m_MeshFilter = _object.GetComponentInChildren<MeshFilter>();
    }

    /// <summary>
    /// Has no effect unless the gamepad is the active input, so the icon never appears for other
    /// inputs.
    /// </summary>
    public void SelectObject(bool _select)
    {
        if (InputService.IsGamepad())
        {
            m_Selected = _select;
            var guide = m_IconValue.gameObject.GetComponent<GamepadGuide>();
            if (guide)
            {
                guide.Show(_select, true, false);
            }
        }
    }

    /// <summary>
    /// Runs after every Update, so the icon follows the target's final position for the frame.
    /// </summary>
    private void LateUpdate()
    {
        if (m_Selected)
        {
            var position = m_Transform.position;
            if (m_MeshFilter)
            {
                // Mesh bounds are local and unscaled: a mesh whose max y is 2 puts the icon 2.2
                // units above the pivot, shifted forward by the max z.
                position.y += m_MeshFilter.sharedMesh.bounds.max.y * 1.1f;
                position.z += m_MeshFilter.sharedMesh.bounds.max.z;
            }
            else
            {
                // Without a mesh, the icon sits at 90 percent of the collider's world-space height
                // above the pivot.
                position.y += m_Current.bounds.size.y * 0.9f;
            }

            var point = Camera.main.WorldToScreenPoint(position);
            m_IconValue.position = new Vector3(point.x, point.y, 0f);
        }
    }

    /// <summary>
    /// Also hides the NPC name label, whichever object is being deselected.
    /// </summary>
    private static void Deselect(Collider _collider)
    {
        if (_collider)
        {
            var selectable = _collider.GetComponentInChildren<SelectableBehaviour>();
            if (selectable)
            {
                selectable.Deselect();
            }
            IconsLayer.instance.HideNpcName();
        }
    }

    /// <summary>
    /// Distance is measured to the player's Anchor, not to the player's own transform.
    /// </summary>
    private Collider GetNearest()
    {
        return m_Colliders.Count == 0
            ? null
            : m_Colliders.OrderBy(c => Vector3.Distance(c.gameObject.transform.position, Player.instance.Anchor.position)).First();
    }

    /// <summary>
    /// Needs m_Current to be set. With true, returns candidates of the same kind as the target
    /// (camera or non-camera); with false, those of the other kind.
    /// </summary>
    public IEnumerable<Collider> GetColliders(bool horizontalDirection)
    {
        return m_Colliders.Where(c => IsColliderAvailable(c, horizontalDirection));
    }

    private bool IsColliderAvailable(Collider collider, bool horizontalDirection)
    {
        // Example: the current target is a Camera and the other is an NPC, so differs is true and
        // the NPC is returned only for a non-horizontal request.
        var currentIsCamera = m_Current.tag.Equals("Camera");
        var otherIsCamera = collider.tag.Equals("Camera");
        var differs = currentIsCamera ^ otherIsCamera;
        return horizontalDirection ? !differs : differs;
    }

    /// <summary>
    /// Unity's overloaded truth test turns a destroyed target into a real null for callers.
    /// </summary>
    public Collider GetCurrentObject()
    {
        return m_Current ? m_Current : null;
    }
}
