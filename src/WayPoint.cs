/*
 * Marks a position that an Npc can hold, drawn in the editor as a wire sphere of radius 0.2 in the
 * chosen colour.
 */
using UnityEngine;

/// <summary>
/// Runs in edit mode as well.
/// </summary>
[ExecuteInEditMode]
public class WayPoint : MonoBehaviour {
	[HideInInspector]
	public Npc Holder;
	public Color Color = Color.magenta;

	// Use this for initialization
	private void Start() {
	}

	private void OnDrawGizmos() {
		Gizmos.color = Color;

		Gizmos.DrawWireSphere(transform.position, 0.2f);
	}
}
