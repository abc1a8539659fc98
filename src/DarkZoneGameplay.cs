using UnityEngine;
using System;

/// <summary>
/// Temporarily lifts a dark zone while characters are inside it. Hiding removes it from the
/// renderer, retags it "SpyCameraRecord" and moves it to layer 2. Showing reverses this. A
/// countdown, counted in FixedUpdate, decides when the zone shows again and fires any queued
/// callbacks once.
/// </summary>
public class DarkZoneGameplay : MonoBehaviour 
{
    float m_Delay = 0.0f;
    bool m_DelayedShow = false;
    DarkZoneController m_Controller;
    Action m_Callback;
    bool m_Show = true;

	void Start ()
    {
        m_Controller = GetComponent<DarkZoneController>();
        gameObject.layer = 0;
	}

    void FixedUpdate()
    {
        if (m_DelayedShow)
        {
            if (m_Delay > 0.0f)
            {
                m_Delay -= Time.deltaTime;
            }
            else
            {
                Show();

                if (m_Callback != null)
                {
                    m_Callback();
                    m_Callback = null;
                }
                m_DelayedShow = false;
            }

        }
        else
        {
            // With no countdown pending, the zone is shown again every physics step.
            Show();
        }
    }

    void OnTriggerStay(Collider _collider)
    {
        Npc npc = _collider.GetComponent<Npc>();
        // The trigger fires on every physics step while someone is inside, so the five-second
        // countdown keeps restarting. The zone returns five seconds after the last qualifying
        // contact.
        if (_collider.CompareTag("Player") || _collider.CompareTag("Cop") || _collider.CompareTag("Paramedic") || 
            (npc && npc.CurrentAction && npc.CurrentAction.Priority > 2))
        {
            DelayedShow(5.0f);
        }
    }

    public void DelayedShow(float _time, Action _callback = null)
    {
        m_Delay = _time;
        m_DelayedShow = true;

        if (_callback != null)
        {
            // Callbacks add up, and all of them run together when the current countdown ends.
            m_Callback += _callback;
        }

        Hide();
    }

    public void Hide()
    {
        // The m_Show guard keeps repeated calls from re-registering with the controller or
        // rewriting the tag.
        if (m_Show)
        {
            m_Show = false;
            m_Controller.Hide();
            tag = "SpyCameraRecord";
            gameObject.layer = 2;
        }
    }

    public void Show()
    {
        if (!m_Show)
        {
            m_Show = true;
            m_Controller.Show();
            tag = "DarkZone";
            gameObject.layer = 0;
        }
    }

    public bool IsHidden()
    {
        return !m_Show;
    }
}
