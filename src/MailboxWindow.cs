/*
 * Drives the mailbox window as a stack of pages: the current page slides to the origin and is
 * drawn on top while the rest ease back to their starting spots. Pages change via triggers,
 * Left/Right or "flip" buttons, and choosing the current page again flips it. Show pauses via
 * TimeManager and clears the new-mail indicator; disabling returns to page 0 face up and unpauses.
 * The newspaper override sprite is saved by name, and a gamepad button sequence can press
 * m_NoMansSpyButton.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using InControl;

public class MailboxWindow : BaseBehaviour, SaveLoadHandler
{
	void SaveLoadHandler.OnLoad(Queue<object> data)
	{
		// Reads the single value OnSave enqueues; a name with no matching sprite under
		// NewspaperSpritesPath yields null, which clears the override.
		var spriteName = (string)data.Dequeue();
		var sprites = Resources.LoadAll<Sprite>(NewspaperSpritesPath);
		NewspaperImage.overrideSprite = sprites.FirstOrDefault(s => s.name == spriteName);
	}

	void SaveLoadHandler.OnSave(Queue<object> data)
	{
		data.Enqueue(NewspaperImage.overrideSprite.name);
	}

	string SaveLoadHandler.HandlerID()
	{
		return SaveLoadManager.GetUID(gameObject);
	}

    public GameObject[] Pages;

    public Image NewspaperImage;
    public string NewspaperSpritesPath;

    private int m_CurrentIndex = 0;

    private Vector3[] InitPositions;
    private Vector3[] Positions;

    public float Speed = 0.2f;
    public WindowOutline m_WindowOutline;

    private int m_LastCurrentIndex = 1;
    /// <summary>
    /// One flag per step of the gamepad sequence checked in CheckCombo; steps must be met in order.
    /// </summary>
    private bool[] m_Combo = new bool[4];

    /// <summary>
    /// Latches so holding a trigger turns only one page; cleared when the trigger is released.
    /// </summary>
    private bool m_LeftTriggerPressed;
    private bool m_RightTriggerPressed;

    [SerializeField]
    Button m_NoMansSpyButton;

	void Start()
	{
		InitPositions = new Vector3[Pages.Length];
		Positions = new Vector3[Pages.Length];
		for (int i = 0; i < Positions.Length; i++)
        {
			InitPositions[i] = Pages[i].transform.localPosition;
			Positions[i] = Pages[i].transform.localPosition;

			// Copy of i for the closure, so each button targets its own page.
			var idx = i;
			var buttons = Pages[i].GetComponentsInChildren<Button>(true);
			foreach (var button in buttons)
			{
				var name = button.gameObject.name;
				// Any button whose name contains "flip", in any case, selects this page; on the
				// current page that flips it via SetIndex.
				if (name.ToLower().Contains("flip"))
				{
					button.onClick.AddListener(() => SetIndex(idx));
				}
			}
        }

        Refresh();
	}

    void OnDisable()
    {
		if (m_CurrentIndex != 0)
		{
			SetIndex(0);
		}
        Pages[m_CurrentIndex].GetComponentInChildren<MailboxPage>().ForceFlipToFaceSide();
        TimeManager.instance.Pause(false);
    }

    // Update is called once per frame
    void Update ()
    {
        for (int i = 0; i < Pages.Length; i++)
        {
            Vector3 zero = Vector3.zero;
            // A fresh zero velocity and unscaled delta each frame keep the slide moving regardless
            // of Time.timeScale.
            Pages[i].transform.localPosition = Vector3.SmoothDamp(Pages[i].transform.localPosition, Positions[i], ref zero, Speed, float.PositiveInfinity, Time.unscaledDeltaTime);
        }
        // An else-if chain, so at most one trigger press or release is handled per frame.
        if (!m_LeftTriggerPressed && InputService.action.LeftTrigger.WasPressed)
        {
            m_LeftTriggerPressed = true;
            Left();
        }
        else if (!m_RightTriggerPressed && InputService.action.RightTrigger.WasPressed)
        {
            m_RightTriggerPressed = true;
            Right();
        }
        else if (m_LeftTriggerPressed && InputService.action.LeftTrigger.WasReleased)
        {
            m_LeftTriggerPressed = false;
        }
        else if (m_RightTriggerPressed && InputService.action.RightTrigger.WasReleased)
        {
            m_RightTriggerPressed = false;
        }
        if (InputService.IsGamepad())
        {
            if (InputManager.ActiveDevice.AnyButtonWasReleased || InputService.action.DPad.WasPressed)
            {
                CheckCombo();
            }
        }
        else
        {
            // Any non-gamepad frame wipes progress through the sequence.
            ClearCombo();
        }
	}

    void ClearCombo()
    {
        for (int i = 0; i < m_Combo.Length; i++)
        {
            m_Combo[i] = false;
        }
    }

    void CheckCombo()
    {
        // DPad releases are ignored so they do not break the sequence.
        if (InputService.action.DPad.WasReleased)
        {
            return;
        }
        if (!m_Combo[0] && InputService.action.Action3.WasReleased)
        {
            m_Combo[0] = true;
            return;
        }
        if (m_Combo[0] && !m_Combo[1] && InputService.action.DPad.WasPressed && (float)InputService.action.DPadRight > 0.2f)
        {
            m_Combo[1] = true;
            return;
        }
        if (m_Combo[0] && m_Combo[1] && !m_Combo[2] && InputService.action.Action4.WasReleased)
        {
            m_Combo[2] = true;
            return;
        }
        if (m_Combo[0] && m_Combo[1] && m_Combo[2] && !m_Combo[3] && InputService.action.DPad.WasPressed && (float)InputService.action.DPadRight > 0.2f)
        {
            m_Combo[3] = true;
            if (m_NoMansSpyButton.isActiveAndEnabled)
            {
                m_NoMansSpyButton.onClick.Invoke();
            }
            return;
        }
        // Any other input resets the sequence, including any input after it completed.
        ClearCombo();
    }

    public void Show()
    {
        GuiManager.instance.FocusCenter(m_WindowOutline, true, true);
        gameObject.SetActive(true);
        GetComponent<CloseableWindow>().AddToStack();
		BehaviourSingleton<MailboxController>.instance.OnMailWindowOpened();
        TimeManager.instance.Pause(true);
    }

    public void Close()
    {
        GuiManager.instance.CloseMiddle();
        gameObject.SetActive(false);
        GetComponent<CloseableWindow>().RemoveFromStack();
    }

    public void Left()
    {
        SetIndex(FindNextIndex(-1));
    }

    public void Right()
    {
        SetIndex(FindNextIndex(1));
    }

    int FindNextIndex(int direction)
    {
        int index = m_CurrentIndex;
        // Walks from the next index in the given direction, wrapping: setting i to Pages.Length or
        // -1 and continuing lets the step land on the last or first page. With 3 pages, current 0
        // and direction -1, i goes -1, 3, then 2, and Pages[2] is returned if active. If no other
        // page is active the loop returns to the current index, so SetIndex then flips that page.
        for (int i = m_CurrentIndex + direction; i != m_CurrentIndex; i+=direction)
        {
            if(i < 0)
            {
                i = Pages.Length;
                continue;
            }
            else if (i >= Pages.Length)
            {
                i = -1;
                continue;
            }

            if (Pages[i].activeSelf)
            {
                index = i;
                break;
            }
        }
        return index;
    }

    public void SetIndex(int _idx)
    {
        // Selecting the page already shown flips it instead of moving.
        if (m_CurrentIndex == _idx)
        {
            Pages[_idx].GetComponentInChildren<MailboxPage>().Flip();
        }
        else
        {
            m_CurrentIndex = _idx;
            Refresh();
        }
    }

    private void Refresh()
    {
        m_CurrentIndex = Mathf.Clamp(m_CurrentIndex, 0, Pages.Length - 1);
        for (int i = 0; i < Positions.Length; i++)
            Positions[i] = InitPositions[i];

        // The last sibling is drawn on top of the other pages.
        Pages[m_CurrentIndex].transform.SetAsLastSibling();
        Positions[m_CurrentIndex] = Vector3.zero;
		// Bringing a page forward counts as viewing its face side.
		BehaviourSingleton<MailboxController>.instance.OnPageViewed(Pages[m_CurrentIndex].name, true);
        Pages[m_CurrentIndex].GetComponentInChildren<Button>().Select();
    }
}
