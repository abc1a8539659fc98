/*
 * Tracks whether the player and any NPCs are inside this room's box trigger, and exposes the
 * parent Apartment. NPC presence is a counter raised on enter and lowered on exit. Player presence
 * is a flag whose updates are suppressed while spying is set.
 */
using UnityEngine;


public class Room: MonoBehaviour 
{
	Apartment m_Apartment;

	bool m_PlayerWithin;
    int m_NpcWithin;

    bool m_PlayerSpy;

	void Start () 
	{
		m_Apartment = GetComponentInParent<Apartment>();
	}

    public void PlayerSpy(bool spy)
    {
        m_PlayerSpy = spy;
    }

	public bool IsPlayerWithin()
	{
		return m_PlayerWithin;
	}

    public bool IsNpcWithin()
    {
        return m_NpcWithin > 0;
    }

	public bool Contains(Vector3 p)
	{
		// Tests against the collider's world-space bounds, which form an axis-aligned box even
		// when the room is rotated.
		return GetComponent<BoxCollider>().bounds.Contains(p);
	}

    public Apartment apartment { get { return m_Apartment; } }

	void PlayerEnter (bool enter)
	{
	}

	void Update () 
	{
	}
	
	void OnTriggerEnter(Collider other) 
	{
        if (other.CompareTag("NPC"))
        {
            m_NpcWithin++;
        }

        // While m_PlayerSpy is set, the player neither enters nor exits the room.
        if (other.CompareTag ("Player") && !m_PlayerSpy && !m_PlayerWithin) 
		{
			m_PlayerWithin = true;
			PlayerEnter (m_PlayerWithin);
		}
	}

	void OnTriggerExit(Collider other) 
	{
        if (other.CompareTag("NPC"))
        {
            m_NpcWithin--;
        }

        if (other.CompareTag ("Player") && !m_PlayerSpy && m_PlayerWithin) 
		{
			m_PlayerWithin = false;
			PlayerEnter (m_PlayerWithin);
		}
	}
}
