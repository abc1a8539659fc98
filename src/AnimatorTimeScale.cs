/*
 * Applies the serialized m_Speed multiplier to the Animator's "speed" float and to child
 * SkeletonAnimation time scales whenever it changes.
 */
using UnityEngine;
using System.Collections.Generic;

public class AnimatorTimeScale : MonoBehaviour {
	private Animator m_Animator;
	
	[SerializeField]
	private float m_Speed = 1;
	private float m_CurrentSpeed = 1;
	
	Dictionary<SkeletonAnimation, float> m_SkeletonAnimationsSpeeds = new Dictionary<SkeletonAnimation, float>();
	
	// Use this for initialization
	void Start () {
		m_Animator = this.GetComponent<Animator>();
		
		// Stores each skeleton's starting timeScale, inactive ones included, as the base that
		// speed multiplies.
		GetComponentsInChildren<SkeletonAnimation>(true).Modify(a => m_SkeletonAnimationsSpeeds.Add(a, a.timeScale) );
	}
	
	// Update is called once per frame
	void Update () {
		if (!Mathf.Approximately(m_Speed, m_CurrentSpeed)) {
			m_CurrentSpeed = m_Speed;
			m_Animator.SetFloat("speed", m_CurrentSpeed);
			// Scales from the stored base, not the current value: base 0.5 at speed 2 gives 1.
			m_SkeletonAnimationsSpeeds.Modify(kv => kv.Key.timeScale = kv.Value * m_CurrentSpeed);
		}
	}
}
