/*
 * Freezes a cutscene's Animator and every child skeleton when OnPause is called, and resumes them
 * on the next key press. It resumes each skeleton at the time scale it had at Start.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class FinalCutscenePause : MonoBehaviour {

	bool m_Paused = false;
	Animator m_Animator;
	Dictionary<SkeletonAnimation, float> m_SkeletonAnimationsSpeeds = new Dictionary<SkeletonAnimation, float>();

	public void OnPause()
	{
		m_Paused = true;
		m_Animator.SetFloat("speed", 0.0f);
		m_SkeletonAnimationsSpeeds.Modify(kv => 
			{
				kv.Key.timeScale = 0.0f;
			}
		);
	}

	// Use this for initialization
	void Start () {
		m_Animator = GetComponent<Animator>();
		// Speeds are recorded once, so skeletons added as children later are neither paused nor
		// restored.
		GetComponentsInChildren<SkeletonAnimation>(true).Modify(a => m_SkeletonAnimationsSpeeds.Add(a, a.timeScale));
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Only a key press after OnPause resumes; other key presses do nothing.
		if (m_Paused && Input.anyKeyDown)
		{
			m_Paused = false;
			m_Animator.SetFloat("speed", 1.0f);
			m_SkeletonAnimationsSpeeds.Modify(kv => 
				{
					kv.Key.timeScale = kv.Value;
				}
			);
		}
	}
}
