/*
 * Plays the assigned appear particle system; appearParticles must be assigned first.
 */
using UnityEngine;

public class ParticleEffect : MonoBehaviour {

	public ParticleSystem appearParticles;
	
	public void PlayAppearParticle() {
		appearParticles.Play();
	}
	
	public void StopAppearParticle() {
	}
	
}
