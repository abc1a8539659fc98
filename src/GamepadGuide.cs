/*
 * Shows or hides a gamepad button hint image with an alpha fade, and can swap its sprite between
 * PlayStation and Xbox legends. UpdateScheme decides visibility: the hint is hidden under mouse
 * input, and otherwise follows either whether its parent GamepadSelectable is GuiManager's current
 * selectable (when IsSelectable returns true) or m_IsHidden. UpdateScheme reruns on input type
 * changes, active device changes and selection changes. For GUI legends, GamepadUIController
 * button presses also rerun it and toggle m_IsHidden. Only one fade coroutine runs at a time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using InControl;
using System;

public class GamepadGuide : MonoBehaviour
{
    /// <summary>
    /// Each frame alpha moves 4 × unscaledDeltaTime of the remaining distance, about 6.7% at 60
    /// fps, regardless of timeScale.
    /// </summary>
    private const float m_ShowSpeed = 4f;

    /// <summary>
    /// Remembered visibility for guides that are not selectable; Show writes it when saveState is
    /// true.
    /// </summary>
    [SerializeField] private bool m_IsHidden;

    /// <summary>
    /// When set, the sprite is chosen again on every UpdateScheme.
    /// </summary>
    [SerializeField] private bool AutoLegend;

    /// <summary>
    /// When set, input type and device changes force the guide visible, and button presses toggle
    /// it.
    /// </summary>
    [SerializeField] private bool m_GuiLegend;

    [SerializeField] private Sprite XBOXLegend;

    [SerializeField] private Sprite PSLegend;

    private Image m_Image;

    private CanvasRenderer m_Renderer;

    private IEnumerator m_EffectCoroutine;

    private GamepadSelectable m_Selectable;

    private Action<BindingSourceType> typeCallback;

    private Action<InputDevice> deviceCallback;

    private Action<InControl.PlayerAction> actionCallback;

    private Action updateScheme;
    private Action hideAndUpdateScheme;

    /// <summary>
    /// Overriding this to return true ties visibility to the parent GamepadSelectable, which Awake
    /// then requires to exist.
    /// </summary>
    protected virtual bool IsSelectable()
    {
        return false;
    }

    private void Awake()
    {
        m_Image = GetComponent<Image>();
        m_Renderer = GetComponent<CanvasRenderer>();

        if (IsSelectable())
        {
            m_Selectable = GetComponentInParent<GamepadSelectable>();
            m_Selectable.OnSelectionChanged += UpdateScheme;
        }

        // Kept in fields so the same delegate instances can be removed in Unsubscribe; a new
        // lambda there would not match.
        updateScheme = () =>
        {
            if (m_GuiLegend)
            {
                m_IsHidden = false;
            }

            this.UpdateScheme();
        };

        hideAndUpdateScheme = () =>
        {
            if (m_GuiLegend)
            {
                m_IsHidden = !m_IsHidden;
                this.UpdateScheme();
            }
        };

        typeCallback = t => { updateScheme(); };
        deviceCallback = d => { updateScheme(); };
        // Any GamepadUIController button press toggles visibility for GUI legends.
        actionCallback = a => { hideAndUpdateScheme(); };

        InputService.action.OnLastInputTypeChanged += typeCallback;
        InputManager.OnActiveDeviceChanged += deviceCallback;

        // Subscribes only if the controller already exists at Awake; otherwise this guide never
        // receives button presses.
        if (BehaviourSingleton<GamepadUIController>.instance)
        {
            BehaviourSingleton<GamepadUIController>.instance.OnButtonPressed += actionCallback;
        }

        // Starts inactive under mouse input; the call below then recomputes the state.
        gameObject.SetActive(!InputService.IsMouse());
        this.UpdateScheme();
    }

    private void OnDestroy()
    {
        Unsubscribe();
    }

    private void OnEnable()
    {
        this.UpdateScheme();
    }

    private void OnDisable()
    {
        // Unsubscribes here only when the GameObject already compares as destroyed; a normal
        // disable keeps the subscriptions so the guide can come back.
        if (!gameObject)
        {
            Unsubscribe();
        }
    }

    private void Unsubscribe()
    {
        InputService.action.OnLastInputTypeChanged -= typeCallback;
        InputManager.OnActiveDeviceChanged -= deviceCallback;

        if (BehaviourSingleton<GamepadUIController>.instance)
        {
            BehaviourSingleton<GamepadUIController>.instance.OnButtonPressed -= actionCallback;
        }

        if (IsSelectable())
        {
            // The selection handler is removed only for selectable variants, matching where Awake
            // added it.
            m_Selectable.OnSelectionChanged -= UpdateScheme;
        }
    }

    /// <summary>
    /// The bool parameter lets this method subscribe to OnSelectionChanged; visibility is
    /// recomputed from GuiManager rather than taken from it.
    /// </summary>
    private void UpdateScheme(bool selected = false)
    {
        if (AutoLegend)
        {
            this.UpdateLegend();
        }

        var show = !InputService.IsMouse() && (IsSelectable()
                       ? GuiManager.instance.CurrentSelectable == m_Selectable
                       : !m_IsHidden);

        // saveState false keeps this computed result out of m_IsHidden; force makes selectable
        // variants switch active state directly, with no fade.
        Show(show, false, IsSelectable());
    }

    private void UpdateLegend()
    {
        // The Xbox sprite covers every input type other than PSController; a missing sprite leaves
        // the current one.
        if (InputService.inputType == InputService.InputTypes.PSController && PSLegend)
        {
            m_Image.sprite = PSLegend;
        }
        else if (InputService.inputType != InputService.InputTypes.PSController && XBOXLegend)
        {
            m_Image.sprite = XBOXLegend;
        }
    }

    public void Show(bool show, bool saveState = true, bool force = false)
    {
        if (gameObject)
        {
            // Fade path: an inactive object is activated at alpha 0 before it fades in.
            if (m_Renderer && !force)
            {
                if (show && !gameObject.activeSelf)
                {
                    gameObject.SetActive(true);
                    m_Renderer.SetAlpha(0);
                }

                var coroutine = show ? ShowSmooth() : HideSmooth();
                StartEffect(coroutine);
            }
            else
            {
                // With no renderer, or when forced, visibility changes at once.
                gameObject.SetActive(show);
            }

            if (saveState)
            {
                m_IsHidden = !show;
            }
        }
    }

    private void StartEffect(IEnumerator coroutine)
    {
        // Coroutines cannot start on an inactive object, so in that case the fade is skipped.
        if (!gameObject.activeInHierarchy || !m_Renderer)
        {
            return;
        }

        // Stops the previous fade so a show and a hide never run at the same time.
        if (m_EffectCoroutine != null)
        {
            StopCoroutine(m_EffectCoroutine);
        }

        m_EffectCoroutine = coroutine;
        StartCoroutine(m_EffectCoroutine);
    }

    private IEnumerator HideSmooth()
    {
        // The lerp only approaches 0, so the loop ends at 0.05 and then deactivates the object.
        if (!gameObject.activeSelf)
        {
            yield break;
        }

        while (m_Renderer.GetAlpha() > .05f)
        {
            m_Renderer.SetAlpha(Mathf.Lerp(m_Renderer.GetAlpha(), 0, m_ShowSpeed * Time.unscaledDeltaTime));
            yield return new WaitForEndOfFrame();
        }

        gameObject.SetActive(false);
    }

    /// <summary>
    /// Fades until alpha reaches 0.95 and leaves it there; it does not snap to 1.
    /// </summary>
    private IEnumerator ShowSmooth()
    {
        while (m_Renderer.GetAlpha() < .95f)
        {
            m_Renderer.SetAlpha(Mathf.Lerp(m_Renderer.GetAlpha(), 1, m_ShowSpeed * Time.unscaledDeltaTime));
            yield return new WaitForEndOfFrame();
        }
    }
}
