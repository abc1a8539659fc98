/*
 * Singleton that runs paramedic calls, apartment sanitation and blood tests, carried out by a
 * fixed group of doctor Npcs who arrive by car. New calls wait in m_CallsQueue. m_Calls maps each
 * doctor to the call it is working on, or to null when the doctor is idle. CarIn brings the car
 * and doctors in, and each doctor takes a call through FindNextCall. A doctor who finds the queue
 * empty walks back to the car, and when the last doctor is back, CarOut sends the car away. Saving
 * stores the queued and active calls, and loading puts them all back in the queue and calls the
 * car in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Yarn.Unity.Example;

public class Paramedic : BehaviourSingleton<Paramedic>, SaveLoadHandler {
    [SerializeField] private WayPoint m_CarWaypoint;
    [SerializeField] private Npc[] m_Doctors;
    [SerializeField] private PoliceCar m_Car;
    [SerializeField] private NPCAction m_OpenDoorAction;
    [SerializeField] private NPCAction m_SanitationAction;
    [SerializeField] private NPCAction m_GotoCarAction;
    [SerializeField] private NPCSocialAction m_BloodTestAction;

    [SerializeField] private bool TEST_SANITATION;
    [SerializeField] private Npc TEST_BLOOD_TEST;

    /// <summary>
    /// Counts the doctors still expected back at the car before it can leave.
    /// </summary>
    private int m_CarOut;
    private CarStates m_CarState;

    private readonly Dictionary<Npc, ParamedicCall> m_Calls = new Dictionary<Npc, ParamedicCall>();
    private List<ParamedicCall> m_CallsQueue = new List<ParamedicCall>();

    private enum CarStates {
        Free,
        InAction,
        IsHere
    }

    private static readonly string SAVE_VERSION = "2.3";

    string SaveLoadHandler.HandlerID() {
        return SaveLoadManager.GetUID(gameObject);
    }

    void SaveLoadHandler.OnSave(Queue<object> data) {
        if (!SaveLoadData.CheckSavesVersion(SAVE_VERSION))
            return;
        // The call list is enqueued before each call's own data, so OnLoad must dequeue the list
        // first and then let each call read its data in the same order.
        List<ParamedicCall> queue = m_CallsQueue.Concat(m_Calls.Values).Where(c => c != null && c.IsSavable()).ToList();
        data.Enqueue(queue);
        queue.Modify(c => c.OnSave(data));
    }

    void SaveLoadHandler.OnLoad(Queue<object> data) {
        if (!SaveLoadData.CheckSavesVersion(SAVE_VERSION))
            return;
        // Every loaded call, including one that was active when saved, goes back into the queue
        // and is handed out again once the car arrives.
        m_CallsQueue.AddRange((List<ParamedicCall>)data.Dequeue());
        if (m_CallsQueue.Any()) {
            m_CallsQueue.Modify(c => c.OnLoad(data));
            CarIn();
        }
    }

    public NPCAction SanitationAction {
        get { return m_SanitationAction; }
    }

    public NPCAction OpenDoorAction {
        get { return m_OpenDoorAction; }
    }

    public NPCSocialAction NewBloodTestAction {
        get {
            // Each read creates a new copy of the blood test action with its own unique name.
            return Misc.InstantiateWithUniqueName(m_BloodTestAction);
        }
    }

    public ParamedicSanitation StartSanitation(Apartment apartment) {
        var call = new ParamedicSanitation(apartment);
        AddCall(call);
        CarIn();
        return call;
    }

    public ParamedicBloodTest StartBloodTest(Npc npc) {
        var call = new ParamedicBloodTest(npc);
        AddCall(call);
        CarIn();
        return call;
    }

    public int GetCallsCount<T>() where T : ParamedicCall {
        // Counts both waiting and active calls of type T.
        return m_CallsQueue.Concat(m_Calls.Values).Count(c => c is T);
    }

    public void EventCompleted(ParamedicCall call) {
        FindNextCall(call.Cop);
    }

    private void AddCall(ParamedicCall call) {
        m_CallsQueue.Add(call);
        // Sorts available calls ahead of unavailable ones, since true compares greater than false.
        // List.Sort is not stable, so calls of equal availability may not stay in the order they
        // were added.
        m_CallsQueue.Sort((c1, c2) => c2.IsAvailable().CompareTo(c1.IsAvailable()));
    }

    private void CarIn() {
        // When the car is already here, each idle doctor is counted again in m_CarOut and given
        // the next call.
        if (m_CarState == CarStates.IsHere) {
            foreach (var doctor in m_Doctors) {
                // This indexing relies on Start having added every doctor to m_Calls; a missing
                // key throws KeyNotFoundException.
                if (m_Calls[doctor] == null) {
                    m_CarOut++;
                    FindNextCall(doctor);
                }
            }
        }
        // While the car is InAction (driving in or out), new calls wait in the queue, and Update
        // calls CarIn again once the state is Free.
        if (m_CarState != CarStates.Free)
            return;

        m_CarState = CarStates.InAction;
        m_Car.RaceIn(() => {
            foreach (var doctor in m_Doctors) {
                doctor.transform.position = m_CarWaypoint.transform.position;
                doctor.SetAlpha(1f);
                doctor.gameObject.SetActive(true);
                doctor.GetComponent<NavMeshAgent>().enabled = true;
            }
            m_CarState = CarStates.IsHere;
            foreach (var doctor in m_Doctors) {
                FindNextCall(doctor);
            }
            // The counter is set to one per doctor after all of them have been given a call.
            m_CarOut = m_Doctors.Length;
        }, false);
    }

    private void CarOut() {
        // With two doctors, the first call lowers the counter to 1 and returns, and the second
        // lowers it to 0 and sends the car out. When the car is not here, the counter is left
        // unchanged.
        if (m_CarState != CarStates.IsHere || --m_CarOut > 0)
            return;
        m_CarState = CarStates.InAction;
        foreach (var doctor in m_Doctors) {
            doctor.SetAlpha(0f);
            doctor.gameObject.SetActive(false);
            doctor.GetComponent<NavMeshAgent>().enabled = false;
        }
        m_Car.RaceOut(() => { m_CarState = CarStates.Free; });
    }

    private void FindNextCall(Npc cop) {
        // Drops whatever the doctor was doing before giving it new instructions.
        cop.ForceActionComplete(cop.CurrentAction);
        cop.ClearActionsQueue();
        if (m_CallsQueue.Count > 0) {
            var call = m_CallsQueue.First();
            m_CallsQueue.Remove(call);
            if (!call.IsAvailable()) {
                // The doctor first walks to the car, but the call is still assigned to it.
                cop.ApplyAction(m_GotoCarAction);
            }
            m_Calls[cop] = call;
        } else {
            m_Calls[cop] = null;
            // With no work left, the doctor is marked idle, and reaching the car counts toward the
            // car leaving.
            cop.ApplyAction(m_GotoCarAction, null, null, () => CarOut());
        }
    }

    public void StartGlobalSanitation() {
        // Starts a separate sanitation call for each rented apartment numbered below 10.
        Apartment.GetAllApartments().Where(a => a.rented && a.number < 10).Modify(a => StartSanitation(a));
    }

    void Start() {
        foreach (var doctor in m_Doctors) {
            // Seeds every doctor as idle so the m_Calls lookups in CarIn and Update find a key.
            m_Calls[doctor] = null;
        }

        ExampleDialogueUI.CommandEvent += OnDialogCommand;
    }

    void OnDestroy() {
        ExampleDialogueUI.CommandEvent -= OnDialogCommand;
    }

    void Update() {
        foreach (var npc in m_Doctors) {
            var call = m_Calls[npc];
            // The call's Update runs only on frames when Run returns true for that doctor.
            if (call != null && call.Run(npc)) {
                call.Update();
            }
        }
        // Picks up calls that were queued while the car was away or moving.
        if (m_CarState == CarStates.Free && m_CallsQueue.Count > 0) {
            CarIn();
        }
    }

    private void OnDialogCommand(string command, string[] args) {
        // Handles the dialogue command "paramedic_sanitation" from the dialogue UI's CommandEvent.
        if (command == "paramedic_sanitation") {
            StartGlobalSanitation();
        }
    }
}
