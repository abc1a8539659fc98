/*
 * Drives an indicator over an Npc with three slots (action, conversation, thoughts). Each slot is
 * built from frame, icon, negative-frame and effect objects that Init finds under named children,
 * so Init has to run before the other methods. ShowBubble picks a slot and sets its sprite and
 * timers, and Update then fades it in, holds it and fades it out before calling HideAll. Per-slot
 * access counters, the visibility flag and the forbidden and interest flags meet in SetAlpha and
 * EnableInteractiveEffect, which decide what is drawn. OnClick forwards clicks to the Npc and the
 * camera.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Linq;

public class BubbleController : MonoBehaviour {

	/// <summary>
	/// Values index the three slot arrays. None (3) lies outside them, and SetAlpha and
	/// EnableInteractiveEffect both skip it.
	/// </summary>
	public enum BubbleActions
	{
		Action		= 0,
		Conversation,
		Thoughts,
        None,
	}

	public float FadeTime;
	public float ShowDelay;
    public GameObject m_GamepadGuide = null;

    public static float Scale = 50f;

	Npc m_Npc;
	/// <summary>
	/// Remaining fade-in, hold and fade-out seconds, which Update counts down in that order.
	/// </summary>
	float m_Show;
	float m_Hide;
	float m_Delay;
	float m_StartTime;
	bool m_IsHidden;

	//	-------------- ___
	//	action			o
	//  conversation	o
	//	thoughts		o
	//	-------------- ---

	Rect m_ScreenRect = new Rect();

	CanvasRenderer[] m_Frame	= new CanvasRenderer[3];
	CanvasRenderer[] m_Icon		= new CanvasRenderer[3];
    CanvasRenderer[] m_Negative = new CanvasRenderer[3];

	GameObject[] m_Effect = new GameObject[3];
	GameObject[] m_FrameEffect = new GameObject[3];

	float m_AlphaKoeff;
    bool m_IsVisible = true;

	public bool ActionIsForbidden
	{
		set
		{
			if (m_Forbidden != value)
			{
				m_Forbidden = value;
				UpdateInteractive();
			}
		}
	}

	public bool UnscaledTime { get; set; }

	// The clock the fades follow: unscaled when the bubble runs unscaled.
	float Now { get { return UnscaledTime ? Time.unscaledTime : Time.time; } }

	int m_Type;
	bool m_Interactive;
	bool m_Forbidden;
	bool m_Interest;

	public void Init(Npc _npc)
	{
		m_ScreenRect = new Rect(0, 0, Screen.width, Screen.height);			
		m_Npc = _npc;
		m_IsHidden = true;

		// The order here must match BubbleActions, since slot i is later read back through the
		// enum value.
		Transform[] transforms = new Transform[]
		{
			transform.FindChild ("action"),
			transform.FindChild ("conversation"),
			transform.FindChild ("thoughts"),
		};

		for(int i = 0; i < 3; ++ i)
		{
			m_Frame[i]		= transforms[i].transform.FindChild("frame").GetComponent<CanvasRenderer>();
			m_Icon[i]		= transforms[i].transform.FindChild("icon").GetComponent<CanvasRenderer>();
			m_Negative[i]	= transforms[i].transform.FindChild("negative").GetComponent<CanvasRenderer>();

			m_Effect[i]		= transforms[i].transform.FindChild("effect").gameObject;
			m_FrameEffect[i]= transforms[i].transform.FindChild("interactive_effect").gameObject;

		}

		HideAll();
	}


	/// <summary>
	/// These are counters, so several callers can each grant a slot, and SetAlpha draws a slot only
	/// while its counter is above zero. Nothing clamps them, so an extra RemFlag pushes a counter
	/// below zero, and it then needs as many AddFlag calls before the slot shows.
	/// </summary>
	int m_AccessAction = 0;
	int m_AccessConversation = 0;
	int m_AccessThoughts = 0;

    public void AddFlag(BubbleActions _flag)
    {
        if (_flag == BubbleActions.Action)
            m_AccessAction++;
        else if (_flag == BubbleActions.Conversation)
            m_AccessConversation++;
        else if (_flag == BubbleActions.Thoughts)
            m_AccessThoughts++;
    }

    public void RemFlag(BubbleActions _flag)
    {
        if (_flag == BubbleActions.Action)
            m_AccessAction--;
        else if (_flag == BubbleActions.Conversation)
            m_AccessConversation--;
        else if (_flag == BubbleActions.Thoughts)
            m_AccessThoughts--;
    }

    public void SetFlag(BubbleActions _flag,int _value)
    {
        if (_flag == BubbleActions.Action)
            m_AccessAction = _value;
        else if (_flag == BubbleActions.Conversation)
            m_AccessConversation = _value;
        else if (_flag == BubbleActions.Thoughts)
            m_AccessThoughts = _value;
    }

	void Update()
	{
		if(m_IsHidden)
			return;

		if(m_Show > 0)
		{
			m_Show -= UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;

			// With FadeTime 0.5, 0.25 s after SetIcon the time is 0.5, and SmoothStep gives alpha
			// 0.5.
			float time = (Now - m_StartTime) / FadeTime;
			SetAlpha(Mathf.SmoothStep(0f, 1f, time));
		}
		else if(m_Delay > 0)
		{
			SetAlpha(1f);
			m_Delay -= UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
			// Keeping m_StartTime at Now through the hold makes the fade-out start from time 0.
			m_StartTime = Now;
		}
		else if(m_Delay == -1)
		{
			// A delay of exactly -1 holds at full alpha until HideBubble sets m_Delay to 0. Other
			// values between -2 and 0 skip the hold.
			SetAlpha(1f);
			m_StartTime = Now;
		}
		else if(m_Hide > 0)
		{
			m_Hide -= UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;

			float time = (Now - m_StartTime) / FadeTime;
			SetAlpha(Mathf.SmoothStep(1f, 0f, time));
		}
		else
			HideAll();
		
	}

	void OnDestroy()
	{
	}

	/// <summary>
	/// Ends a hold so that Update moves on to the fade-out; nothing is hidden at once.
	/// </summary>
	public void HideBubble()
	{
		m_Delay = 0;		
	}

	/// <summary>
	/// HideAll runs first and clears m_Interactive, so SetInteractive has to be called after this
	/// for a clickable bubble. With None or a null sprite everything stays hidden, though m_Type is
	/// still updated.
	/// </summary>
	public void ShowBubble(BubbleActions _action, Sprite _sprite, float _delay = -2, bool _negative = false, bool forbidden = false, bool interest = false)
	{
		HideAll();
		m_Type = (int)_action;

		if(_action == BubbleActions.None || !_sprite)
			return;

		m_Frame[m_Type].GetComponent<UnityEngine.UI.Image>().enabled		= !_negative;
        m_Negative[m_Type].GetComponent<UnityEngine.UI.Image>().enabled     = _negative;

		m_Forbidden = forbidden;
		m_Interest = interest;

		UpdateInteractive();

		SetIcon(_sprite, _delay);
	}

	public void ActionBubble(Sprite _sprite, float _delay = -2)
	{
		ShowBubble(BubbleActions.Action, _sprite, _delay );
	}

	public void ConversationBubble(Sprite _sprite, float _delay = -2)
	{
		ShowBubble(BubbleActions.Conversation, _sprite, _delay);
	}

	public void ThoughtsBubble(Sprite _sprite, float _delay = -2)
	{
		ShowBubble(BubbleActions.Thoughts, _sprite, _delay);
	}	


	public void SetInteractive(bool _interactive)
	{
		if(m_Interactive == _interactive)
			return;
		
		m_Interactive = _interactive;

		UpdateInteractive();
	}

	void UpdateInteractive()
	{
		EnableInteractiveEffect(m_Type, m_Interactive);
	}

	/// <summary>
	/// Out-of-range types, None included, are ignored. Every effect needs value and m_IsVisible.
	/// The forbidden and frame effects also need m_Forbidden, while the interest effect needs
	/// m_Interest without m_Forbidden. The named child effects are optional.
	/// </summary>
	void EnableInteractiveEffect(int type, bool value)
	{
		if(type < 0)
			return;

		if(type >= 3)
			return;

		var forbiddenEffect = m_Effect[type].transform.FindChild("forbidden");
		var interestEffect = m_Effect[type].transform.FindChild("interest");

		if(forbiddenEffect)
			forbiddenEffect.gameObject.SetActive(value && m_Forbidden && m_IsVisible);
		
		if(interestEffect)
			interestEffect.gameObject.SetActive(value && m_Interest && !m_Forbidden && m_IsVisible);

		m_FrameEffect[type].SetActive(value && m_Forbidden && m_IsVisible);
	}

	void SetIcon(Sprite _sprite, float _delay = -2)
	{
		m_Show = FadeTime;
		// A delay of -2 or lower picks ShowDelay, -1 means hold until HideBubble, and any other
		// value is the hold time in seconds.
		m_Delay = _delay <= -2 ? ShowDelay : _delay;

		m_Icon[m_Type].GetComponent<UnityEngine.UI.Image>().sprite = _sprite;
		m_Hide = FadeTime;
		m_StartTime = Now;

		m_IsHidden = false;
	}

	public void HideAll()
	{
		for(int i = 0; i < 3; ++ i)
		{
			m_Frame[i].SetAlpha(0f);
			m_Frame[i].gameObject.SetActive(false);

			m_Icon[i].SetAlpha(0f);
			m_Negative[i].SetAlpha(0f);

			EnableInteractiveEffect(i, false);
		}
		m_Show = 0f;
		m_Delay = 0f;
		m_Hide = 0f;

		m_IsHidden = true;

		m_Interactive = false;

		m_Interest = false;
		m_Forbidden = false;
	}

	void SetAlpha(float _koeff)
	{
		m_AlphaKoeff = _koeff;

        // A slot is drawn only when m_IsVisible is set and its access counter is positive.
        // Otherwise all three slots are cleared, not just the current one.
        var flag = (BubbleActions)m_Type ;
		bool accessFlag = (flag == BubbleActions.Action && m_AccessAction > 0) ||
             (flag == BubbleActions.Conversation && m_AccessConversation > 0) ||
             (flag == BubbleActions.Thoughts && m_AccessThoughts > 0);

        bool visible = m_IsVisible && accessFlag;

        if (visible && flag != BubbleActions.None)
        {
				m_Frame[m_Type].SetAlpha(m_AlphaKoeff);
				m_Frame[m_Type].gameObject.SetActive(m_AlphaKoeff > 0);

				m_Icon[m_Type].SetAlpha(m_AlphaKoeff);
				m_Negative[m_Type].SetAlpha(m_AlphaKoeff);
        }
        else
        {
			for(int i = 0; i < 3 ; ++ i)
			{
				m_Frame[i].SetAlpha(0f);
				m_Frame[i].gameObject.SetActive(false);
				m_Icon[i].SetAlpha(0f);
		        m_Negative[i].SetAlpha(0f);
				EnableInteractiveEffect(i, false);
			}
		}

		// Passes visibility rather than m_Interactive, so while the bubble is drawn the effects
		// follow the forbidden and interest flags.
		EnableInteractiveEffect(m_Type, visible);
	}

	public void SetVisible(bool _value)
	{
		m_IsVisible = _value;
		SetAlpha (m_AlphaKoeff);
	}

	/// <summary>
	/// Null eventData selects the first frame; otherwise only the frame hit by the pointer raycast
	/// is used. The loop stops at that frame whether or not the Npc accepts the click. On
	/// acceptance the flags clear, the camera moves to the Npc, and a child Animator, if any, gets
	/// the 'clicked' trigger.
	/// </summary>
	public void OnClick(BaseEventData eventData)
	{		
		if(!m_Interactive)
			return;

		foreach(var icon in m_Frame)
		{
			if (eventData != null && !(eventData as PointerEventData).pointerCurrentRaycast.gameObject.Equals (icon.gameObject))
				continue;

			if(m_Npc.OnClickBubble(icon.transform.position, !m_Forbidden))
			{
				m_Forbidden = false;
				m_Interest = false;
				SetInteractive(false);
				RTSCameraController.instance.SmoothToTarget(m_Npc.transform);

                var animator = GetComponentInChildren<Animator>();
                if (animator)
                    animator.SetTrigger("clicked");
			}
			break;
		}
	}

	public bool IsInteractive()
	{
		return m_Interactive;
	}

	/// <summary>
	/// True if any frame is active, the slot is action or conversation, the bubble is interactive,
	/// the frame position lies inside the screen rect taken in Init, and the Npc allows the click
	/// there.
	/// </summary>
	public bool IsClickable()
	{
		return m_Frame.Any(icon => 
			icon.gameObject.activeSelf &&
			(m_Type == 0 || m_Type == 1) && 
			IsInteractive() && 
			m_ScreenRect.Contains(icon.transform.position) &&
			m_Npc.CanClickBubble(icon.transform.position)
		);
	}
}
