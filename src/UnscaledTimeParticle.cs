/*
 * Advances the particle system by unscaled frame time every frame, so it keeps playing at normal
 * speed while the game is paused or sped up.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class UnscaledTimeParticle : MonoBehaviour
{
	void Start ()
	{
	}
    
    // Update is called once per frame
	void Update ()
	{
        GetComponent<ParticleSystem>().Simulate( Time.unscaledDeltaTime, true, false );
	}
}
