/*
 * Exposes the last WayPointsController that ran Start through a static instance; instance is null
 * before that.
 */
using UnityEngine;

public class WayPointsController : MonoBehaviour {
	public WayPoint JobWayPoint;
    public static WayPointsController instance { get; private set; }
    private void Start() {
        instance = this;
    }

    private void Update() {
    }
}
