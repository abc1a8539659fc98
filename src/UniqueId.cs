/*
 * Holds the id that GetUID returns as a handler's save key, one per GameObject.
 */
using UnityEngine;

[DisallowMultipleComponent]
public class UniqueId : MonoBehaviour
{
    [UniqueIdentifier] public string UID;
}
