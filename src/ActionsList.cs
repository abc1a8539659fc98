/*
 * Unity component that only holds a PlayerAction array assigned in the inspector.
 */
using UnityEngine;

public class ActionsList : MonoBehaviour {
    public PlayerAction[] Actions;
}
