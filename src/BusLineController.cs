/*
 * Runs a bus that carries NPCs between a stop and the rest of the scene. Update starts a trip in
 * two cases: an NPC is waiting at one of the child waypoints, or CallBus or Bring has queued a
 * request. The bus drives from StartPoint to StopPoint, drops the queued NPCs at LeavePoint one
 * after another, hides the waiting NPCs and sends them to LeavePoint, then drives on to
 * FinishPoint. m_InProgress blocks a second trip until the bus is hidden again. The queue of
 * arriving NPCs is saved and restored by UID through the SaveLoadHandler calls.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Collections;
using Object = UnityEngine.Object;

public class BusLineController : MonoBehaviour, SaveLoadHandler
{
    /// <summary>
    /// Assigned in Start, so it stays null until this component's Start has run.
    /// </summary>
    public static BusLineController instance;

    public WayPoint StartPoint;
    public WayPoint StopPoint;
    public WayPoint FinishPoint;

    public WayPoint LeavePoint;

    public Transform Bus;
    public Animator BusAnimation;

    public float StartDelay = 1.0f;
    public float StopDelay = 5.0f;
    public float NpcDelay = 0.5f;
    public float MoveTime = 5.0f;

    /// <summary>
    /// Filled once in Start from the child WayPoints; waiting NPCs are found through each point's
    /// Holder.
    /// </summary>
    private WayPoint[] m_Points;
    /// <summary>
    /// NPCs to be dropped at LeavePoint on the next stop; emptied once that stop's drop-offs are
    /// scheduled.
    /// </summary>
    private List<Npc> m_Npcs = new List<Npc>();

    private float m_Delay;
    /// <summary>
    /// Set as soon as a trip is scheduled and cleared only when the bus reaches FinishPoint.
    /// </summary>
    private bool m_InProgress;

    /// <summary>
    /// Pending bus requests; any positive count starts a trip, and each stop resets it to zero.
    /// </summary>
    private int m_BusCalls;

    private void Start()
    {
        instance = this;

        m_Points = GetComponentsInChildren<WayPoint>();
        Bus.gameObject.SetActive(false);
    }

    private void Update()
    {
        // No trip starts while a save is being restored, so OnLoad can fill the queue first.
        if (SaveLoadManager.IsLoadInProgress)
        {
            return;
        }

        if (!m_InProgress)
        {
            foreach (WayPoint point in m_Points)
            {
                Npc npc = point.Holder;
                // A holder that is not IsKeepGoing counts as waiting for the bus.
                if (npc && !npc.IsKeepGoing())
                {
                    StartBus();
                    break;
                }
            }

            if (m_BusCalls > 0)
            {
                StartBus();
            }
        }
    }

    public void CallBus()
    {
        m_BusCalls++;
    }

    private void StartBus()
    {
        if (m_InProgress)
        {
            return;
        }

        Misc.DelayedAction(this, StartDelay, () =>
        {
            Bus.gameObject.SetActive(true);
            Bus.position = StartPoint.transform.position;
            StartCoroutine(Actions.Move(Bus, StopPoint.transform.position, MoveTime, BusLeaves));
        });

        // Set before StartDelay elapses, so Update does not schedule a second trip during the
        // delay.
        m_InProgress = true;
    }

    /// <summary>
    /// Queues an NPC for the next drop-off and requests a bus.
    /// </summary>
    public void Bring(Npc _npc)
    {
        m_Npcs.Add(_npc);
        CallBus();
    }

    public void Bring(Npc[] _npc)
    {
        m_Npcs.AddRange(_npc);
        CallBus();
    }

    void BusLeaves()
    {
        BusAnimation.SetTrigger("next");
        Misc.DelayedAction(this, StopDelay, () =>
        {
            foreach (WayPoint point in m_Points)
            {
                Npc npc = point.Holder;

                // Only NPCs still waiting at a point are taken; they are hidden, freed from the
                // point and sent to LeavePoint.
                if (npc && !npc.IsKeepGoing())
                {
                    npc.SetAlpha(0.0f);
                    npc.Target = LeavePoint.transform;
                    point.Holder = null;
                    // When the NPC's CustomCallback fires and it is still a settler, it is queued
                    // for the next trip and paused until then.
                    npc.CustomCallback.AddListener(() =>
                    {
                        if (npc.Settler)
                        {
                            CallBus();
                            m_Npcs.Add(npc);
                            npc.Pause();
                        }
                    });
                }
            }

            // Drop-offs are staggered: with NpcDelay 0.5 and three queued NPCs they appear at 0,
            // 0.5 and 1.0 seconds, and the bus departs at 1.5 seconds.
            for (int i = 0; i < m_Npcs.Count; ++i)
            {
                // Declared inside the loop so each delayed closure keeps its own NPC.
                Npc npc = m_Npcs[i];
                Misc.DelayedAction(this, NpcDelay * i, () =>
                {
                    npc.transform.position = LeavePoint.transform.position;
                    npc.SetAlpha(1.0f);
                    npc.Resume();
                }, false);
            }

            // The departure delay reads m_Npcs.Count here, before the queue is cleared below.
            Misc.DelayedAction(this, NpcDelay * m_Npcs.Count, () =>
            {
                BusAnimation.SetTrigger("next");
                StartCoroutine(Actions.Move(Bus, FinishPoint.transform.position, MoveTime, () =>
                {
                    Bus.gameObject.SetActive(false);
                    // Clearing the flag here lets Update start the next trip.
                    m_InProgress = false;
                }));
            }, false);

            // The scheduled closures already hold their NPCs, so the queue can be emptied; NPCs
            // queued after this ride the next trip.
            m_Npcs.Clear();
            m_BusCalls = 0;
        });
    }

    public void OnSave(Queue<object> data)
    {
        var getUid = new System.Func<Npc, string>(npc => SaveLoadManager.GetUID(npc.gameObject));
        // Saves one list of NPC UIDs in queue order; OnLoad dequeues exactly this entry.
        data.Enqueue(m_Npcs.Select(n => getUid(n)).ToList());
    }

    public void OnLoad(Queue<object> data)
    {
        var npcs = Misc.GetAllObjectsInScene<Npc>();
        // Matches a UID against every Npc in the scene and takes the first hit.
        var getByUid = new System.Func<string, Npc>(uid => npcs.FirstOrDefault(n => SaveLoadManager.GetUID(n.gameObject) == uid));

        var npcUids = (List<string>) data.Dequeue();
        m_Npcs = npcUids.Select(uid => getByUid(uid)).ToList();

        // Restored NPCs are hidden and paused until the bus drops them off, and a bus is requested
        // for them.
        if (m_Npcs.Count > 0)
        {
            m_Npcs.Modify(n =>
            {
                n.SetAlpha(0.0f);
                n.Pause();
            });
            CallBus();
        }
    }

    public string HandlerID()
    {
        // The handler id is the UID of this controller's own GameObject.
        return SaveLoadManager.GetUID(gameObject);
    }
}
