/*
 * Pairs an NPCAction with a UnityEvent to invoke for it.
 */
using System;
using UnityEngine.Events;

public class CustomActionCallback
{
  public NPCAction Action;

  public UnityEvent Callback;
}
