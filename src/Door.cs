/*
 * Door that swings by reference counting: each Open call adds an opener and each Close removes
 * one. The mesh turns toward the open angle while any opener remains or the close delay is still
 * running. The first opener of a closed door picks the swing side from its direction, plays the
 * open sound and fires any pending peep cancel callback. Update also switches the NavMeshObstacle
 * and the collider's raycast layer from the mesh angle, and eases the peephole cone's scale. Only
 * the counter is saved, and loading a positive count reopens the door once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Door : SelectableBehaviour, SaveLoadHandler
{
	public float AnimationSpeed = 300f;
	public float Angle = 90f;
	public float CloseDelay;
	public Transform DoorMesh;
	public GameObject PeepCone;
	public float PeepSpeed = 0.1f;
	public DarkZoneGameplay DarkZone;
	public bool FullAccess;

	public ActionAudioSettings OpenSound;
	public ActionAudioSettings CloseSound;

	public int NavigationMask;

	private int m_OpenCounter;
	private float m_Angle;
	private float m_Delay;
	private Collider m_DoorCollider;
	private Collider m_OpenedDoorCollider;

	private Vector3 m_PeepConeDump;
	private Vector3 m_PeepConeScale;

	private AudioSource m_AudioSource;

	private NavMeshObstacle m_Obstacle;

    private bool m_FullPermission;
    private Action m_CancelCallback;

	[HideInInspector]
	public bool KnockKnock;

	[HideInInspector]
	public int Settlers;

    /// <summary>
    /// Clamped at zero, so a Close with no opener left keeps the count at zero.
    /// </summary>
    private int OpenCounter
    {
        get { return m_OpenCounter; }
        set
        {
            m_OpenCounter = value;
            if (m_OpenCounter < 0)
                m_OpenCounter = 0;
        }
    }

	[HideInInspector]
    public bool FullPermission{
        get { return m_FullPermission || FullAccess; }
        set {
            m_FullPermission = value;
            if(value)
                BehaviourSingleton<Player>.instance.AccessDoor(this);
            else
                BehaviourSingleton<Player>.instance.DenyDoor(this);
        }
    }

	private void Start()
	{
		m_DoorCollider = GetComponent<Collider>();
		if (PeepCone)
		{
			m_PeepConeScale = PeepCone.transform.localScale;
		}

		m_Obstacle = DoorMesh.GetComponentInChildren<NavMeshObstacle>();
		m_AudioSource = GetComponent<AudioSource>();
	}

    private void Update()
    {
	    if (DoorMesh)
	    {
			if (OpenCounter == 0 && m_Delay > 0f)
			{
				m_Delay -= Time.deltaTime;
			}
			// Rotates at AnimationSpeed degrees per second: at 300 and a 0.02 s frame the mesh
			// turns 6 degrees, so it reaches 90 in 15 frames.
			float angle = Mathf.MoveTowardsAngle(DoorMesh.transform.eulerAngles.y, (OpenCounter > 0 || m_Delay > 0f) ? m_Angle : 0f, Time.deltaTime * AnimationSpeed);
			DoorMesh.transform.eulerAngles = new Vector3(0f, angle, 0f);

            // A negative swing reads back as an angle near 360, so this magnitude test catches
            // both sides.
            bool doorIsOpen = DoorMesh.transform.eulerAngles.magnitude > 0.1;
		    m_Obstacle.enabled = doorIsOpen;
		    m_DoorCollider.gameObject.layer = doorIsOpen ? LayerMask.NameToLayer("Ignore Raycast") : 0;
	    }

        if (PeepCone && PeepCone.activeSelf)
		{
			Vector3 velocity = Vector3.zero;
			PeepCone.transform.localScale = Vector3.SmoothDamp(PeepCone.transform.localScale, m_PeepConeDump, ref velocity, PeepSpeed);
        }
	}

	public bool IsVisualOpened()
	{
		return m_Delay > 0f;
	}

    private void Open()
	{
		Open(transform.position - transform.parent.position);
    }

	public void Open(Transform _opener)
	{
		Open(_opener.position - transform.position);
	}

 
	public void Open(Vector3 _direction)
	{
		// Only the sign of x matters: a direction of (-2, 0, 1) gives x of about -0.89, fDelta
		// 0.89 and m_Angle = 90, while any positive x gives -90. A direction with zero x adds no
		// opener.
		float fDelta = Mathf.Abs(_direction.normalized.x);
		if (fDelta > 0f)
		{
			// Reopening while the close delay still runs keeps the old angle and plays no sound.
			if (OpenCounter == 0 && m_Delay <= 0f)
			{
				m_Angle = Angle * (-_direction.normalized.x / fDelta);
                if(m_CancelCallback != null)
                {
				    m_CancelCallback();
				    m_CancelCallback = null;
                }
                ActionAudioPlayer.PlayActionAudio(m_AudioSource, BalanceSingleton<GameSettings>.instance.DoorOpen.GetActionAudio(ActionAudio.AudioTags.Any), 0f, 0f);
            }
			OpenCounter++;
		}
    }

	public void ShowPeep(Action _hide_callback)
	{
		if (PeepCone)
		{
			PeepCone.SetActive(true);
			DarkZoneRenderer.instance.NeedRefresh = true;
			m_PeepConeDump = m_PeepConeScale;
			PeepCone.transform.localScale = new Vector3(m_PeepConeScale.x, 0.1f, 0.1f);
            m_CancelCallback = _hide_callback;
		}
	}

	public void HidePeep()
	{
		if (PeepCone)
		{
			PeepCone.SetActive(false);
			DarkZoneRenderer.instance.NeedRefresh = true;
            m_PeepConeDump = m_PeepConeScale;
			PeepCone.transform.localScale = m_PeepConeScale;
            m_CancelCallback = null;
		}
    }

	public void Close()
	{
		// Only the last opener starts the close delay, and the close sound is delayed by the same
		// CloseDelay.
		if (OpenCounter == 1)
		{
			m_Delay = CloseDelay;
			ActionAudioPlayer.PlayActionAudio(m_AudioSource, BalanceSingleton<GameSettings>.instance.DoorClose.GetActionAudio(ActionAudio.AudioTags.Any), CloseDelay, 0f);
		}
		OpenCounter--;
    }



	public void Arrest()
	{
		if (OpenCounter != 0)
		{
			OpenCounter = 0;
			m_Delay = CloseDelay;
		}
		Settlers = 0;
		FullAccess = false;
    }

	public bool IsOpened()
	{
		return OpenCounter > 0;
    }

    public void OnTimePaused(bool paused)
	{
		this.enabled = !paused;
	}
	
	#region == Save ==

	public void OnSave (Queue<object> data)
	{
		data.Enqueue(OpenCounter);
	}

	public void OnLoad (Queue<object> data)
	{
		// If the saved count was positive, Open() runs once, so the restored count is 1 and not
		// the saved value.
		int openCounter = (int)data.Dequeue();
		if(openCounter > 0)
			Open ();
	}

	public string HandlerID()
	{
		return SaveLoadManager.GetUID(gameObject);
	}

	#endregion
}
