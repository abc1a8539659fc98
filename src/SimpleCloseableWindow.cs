/*
 * Keeps the window on the stack exactly while it is enabled, with no other close logic.
 */
using UnityEngine;

[RequireComponent(typeof(CloseableWindow))]
public class SimpleCloseableWindow : MonoBehaviour
{
    void OnEnable()
    {
        GetComponent<CloseableWindow>().AddToStack();
    }

    void OnDisable()
    {
        GetComponent<CloseableWindow>().RemoveFromStack();
    }
}
