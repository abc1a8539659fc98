/*
 * Pairs an NPCAction with a countdown in seconds, set by the constructor.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class ActionCountdown
{
  public NPCAction Action;

  public float Countdown;

  public ActionCountdown(NPCAction action, float seconds)
  {
    this.Action = action;
    this.Countdown = seconds;
  }
}
