using UnityEngine;
using UnityEngine.Events;

using FullInspector;

[RequireComponent(typeof(Animator))]
public class AnimatorCallbacks : BaseBehavior
{
	public UnityEvent<string> StateEnterEvent;
	public UnityEvent<string> StateExitEvent;

	// Use this for initialization
	void Start () { 
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
