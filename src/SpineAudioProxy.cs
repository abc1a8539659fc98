/*
 * Plays a clip on the attached AudioSource whenever the skeleton fires an animation event whose
 * name is a key in Sounds. A new clip replaces the one playing, and unmapped events are ignored.
 */
using UnityEngine;
using System.Collections.Generic;
using Spine;
using FullInspector;

[RequireComponent(typeof(SkeletonAnimation))]
[RequireComponent(typeof(AudioSource))]
public class SpineAudioProxy : BaseBehavior {

	AudioSource m_Audio;

	public Dictionary<string, AudioClip> Sounds = new Dictionary<string, AudioClip>();

	void Start () {
        GetComponent<SkeletonAnimation>().state.Event += OnEvent;
		m_Audio = GetComponent<AudioSource> ();
	}
	
	void Update () {
	
	}

    void OnEvent(Spine.AnimationState state, int idx, Spine.Event e) {
		if (Sounds.ContainsKey (e.Data.Name)) {
			m_Audio.clip = Sounds [e.Data.Name];
			m_Audio.Play();
		}
    }
}
