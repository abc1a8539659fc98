/*
 * Opens the floor selector when the player enters this trigger while not moving between floors.
 */
using UnityEngine;

public class FloorChangeArea : MonoBehaviour {
	void OnTriggerEnter(Collider _collider) {
		if(_collider.CompareTag("Player") && !Player.instance.m_IsMovingOnFloor) {
            FloorSelector.instance.Show();
        }
	}
}
