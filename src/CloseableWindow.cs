/*
 * Registers a window on the shared CloseableWindowsStack and carries the OnEscape event that the
 * stack invokes to close it. AddToStack also moves gamepad selection into the window.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[AddComponentMenu("UI/Closeable Window")]
public class CloseableWindow : MonoBehaviour
{
    public UnityEvent OnEscape;

    [SerializeField]
    private bool m_BlockSceneUI;

    public bool BlockSceneUi { get { return m_BlockSceneUI; } }

    private void Awake()
    {
        // Guarantees that OnEscape is non-null for the stack's callers.
        if (OnEscape == null)
        {
            OnEscape = new UnityEvent();
        }
    }

    public void AddToStack()
    {
        BehaviourSingleton<CloseableWindowsStack>.instance.Add(this);

        EventSystem.current.SetSelectedGameObject(null);

        if (InputService.IsGamepad())
        {
            // Picks the first interactable control not tagged Unselectable, searching this object
            // and its children. If there is none, the selection stays cleared.
            Selectable button = GetComponentsInChildren<Selectable>().Where(b => b.IsInteractable() && !b.CompareTag("Unselectable")).FirstOrDefault();
            if (button != null)
            {
                EventSystem.current.SetSelectedGameObject(button.gameObject);
            }
        }
    }

    public void RemoveFromStack()
    {
        EventSystem.current.SetSelectedGameObject(null);
        BehaviourSingleton<CloseableWindowsStack>.instance.Remove(this);
    }
}
