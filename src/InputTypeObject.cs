/*
 * Shows or hides its GameObject by input type, re-checking on enable and whenever the last input
 * type or active device changes. Subscribing in Awake rather than OnEnable keeps callbacks live
 * while inactive, so the object can reactivate itself; Disable deactivates and stops listening.
 */
using System;
using UnityEngine;
using System.Linq;
using InControl;

public class InputTypeObject : MonoBehaviour
{
    [SerializeField]
    private InputService.InputTypes[] m_InputTypes = new InputService.InputTypes[0];
    [SerializeField]
    private bool m_ActiveWhen = false;

    private Action<BindingSourceType> typeCallback;
    private Action<InputDevice> deviceCallback;

    public void Disable()
    {
        gameObject.SetActive(false);
        Unsubscribe();
    }

    void Awake()
    {
        typeCallback = (type) =>
        {
            UpdateVisibility();
        };

        deviceCallback = (device) =>
        {
            UpdateVisibility();
        };

        InputService.action.OnLastInputTypeChanged += typeCallback;
        InputManager.OnActiveDeviceChanged += deviceCallback;
    }

    void OnEnable()
    {
        UpdateVisibility();
    }

    void OnDestroy()
    {
        Unsubscribe();
    }

    void OnDisable()
    {
        if (!gameObject)
        {
            Unsubscribe();
        }
    }

    void Unsubscribe()
    {
        InputService.action.OnLastInputTypeChanged -= typeCallback;
        InputManager.OnActiveDeviceChanged -= deviceCallback;
    }

    protected virtual void UpdateVisibility()
    {
        // Active when m_ActiveWhen equals whether the type is listed: true shows it only for
        // listed types, false hides it for them.
        gameObject.SetActive(!(m_ActiveWhen ^ m_InputTypes.Contains(InputService.inputType)));
    }
}
