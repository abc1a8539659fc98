/*
 * Scales the pitch of every child audio source with the game's time scale, so sound slows and
 * halts along with gameplay. Each source's pitch as read in Start is kept as its base pitch.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class AudioTimeScaler : MonoBehaviour
{
	AudioSource[] m_Sources;
    Animator m_Animator;
    SkeletonAnimation m_SkeletonAnimation;
	float[] m_Pitch;
	
	private float m_Scale = 1;

	void Start()
	{
		m_Sources = GetComponentsInChildren<AudioSource>(true);
        m_Animator = GetComponentInChildren<Animator>();
        m_SkeletonAnimation = GetComponentInChildren<SkeletonAnimation>();
        m_Pitch = new float[m_Sources.Length];
		
		// Base pitches are read only once, here, so later pitch changes and sources added after
		// Start are not picked up.
		m_Sources.ModifyIndexed((s, i) => 
			{
				m_Pitch[i] = s.pitch;	
			});
	}

	void Update()
	{
		float time = Time.timeScale;
        // Animations that run on unscaled time keep audio at full speed. The Spine check takes
        // priority over the Animator check.
        if (m_SkeletonAnimation)
        { 
            if (m_SkeletonAnimation.UnscaledTime)
             {
                 time = 1.0f;
             }
        }
        else if (m_Animator && m_Animator.updateMode == AnimatorUpdateMode.UnscaledTime)
        {
            time = 1.0f;
        }

		// Clamping means a fast-forward never raises the pitch. For example, a base pitch of 1.2
		// at timeScale 0.5 gives 0.6, and a timeScale of 0 gives pitch 0 and pauses the source.
		time = Mathf.Clamp(time, 0, 1);
		// Sources are only written when the scale changes. Because m_Scale starts at 1, nothing is
		// written while time runs at normal speed.
		if(m_Scale == time)
			return;

		for(int i = 0; i < m_Sources.Length; i++)
		{
			m_Sources[i].pitch = m_Pitch[i] * time;
            if (time > 0.0f)
            {
                m_Sources[i].UnPause();
            }
            else
            {
                m_Sources[i].Pause();
            }
		}

		m_Scale = time;
	}
}
