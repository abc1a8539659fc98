/*
 * Sends the paramedic to take a blood test from one tenant and reports it to the quest system on
 * completion. OnRun points the shared blood-test action at the tenant through a persistent target
 * built from the tenant's data, and no door is opened for this call.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class ParamedicBloodTest : ParamedicCall {
  private Npc m_Npc;
  private NPCSocialAction m_Action;

  public ParamedicBloodTest() {} // Used by deserializer

  public ParamedicBloodTest(Npc npc) {
    m_Npc = npc;
  }

  override protected void OnRun()
  {
    m_Action = BehaviourSingleton<Paramedic>.instance.NewBloodTestAction;

    NPCPersistenTarget target = new NPCPersistenTarget();
    target.NPCTarget = m_Npc.Data;
    m_Action.FindTarget = target;

    Cop.ApplyAction(m_Action, null, null, () => {
      Complete();
    });
  }

  override public void Update() {

  }

  override public bool IsAvailable() {
    bool available = false;

    // Any exception from reaching the tenant, such as a tenant missing after load, is swallowed
    // and counts as unavailable.
    try {
      available = m_Npc.IsAvailable();
    } catch {

    }

    return available;
  }

  override protected bool ShouldBeCancelled() {
    // Starts as true, so a failure to reach the tenant cancels the call. Otherwise the call is
    // cancelled only when the tenant's object is inactive.
    bool shouldBeCancelled = true;

    try {
      shouldBeCancelled =  !m_Npc.gameObject.activeSelf;
    } catch {

    }

    return shouldBeCancelled;
  }

  override protected void OnComplete() {
    base.OnComplete();

    BehaviourSingleton<QuestManager>.instance.InvokeCondition<BloodTestCondition>(m_Npc, -1);
  }

  override public bool IsSavable() {
    return true;
  }

  override public void OnSave(Queue<object> data) {
    data.Enqueue(m_Npc.Data.name);
  }

  override public void OnLoad(Queue<object> data) {
    string npcDataName = (string)data.Dequeue();
    // FirstOrDefault leaves m_Npc null when no tenant has the saved name, and the try blocks above
    // then report unavailable and cancelled.
    m_Npc = (from n in Misc.GetAllObjectsInScene<Npc>()
                  where n.Data.name.Equals(npcDataName)
                  select n).FirstOrDefault();
  }
}
