/*
 * Each frame, sets the AudioSource volume to volumePerParticle for each live particle; at 0.01,
 * 100 particles give full volume. Uses this object's ParticleSystem unless another is assigned.
 */
using UnityEngine;

[System.Serializable]
[RequireComponent(typeof(AudioSource))]
public class ParticlesAudioVolume : MonoBehaviour {
	public float volumePerParticle;
	public ParticleSystem otherParticles;
	private AudioSource au;

	public ParticlesAudioVolume() {
		volumePerParticle = 0.01f;
	}
	public virtual void  Start (){
		if (!otherParticles) otherParticles = GetComponent<ParticleSystem>();
		au = GetComponent<AudioSource>();
	}
	public virtual void  Update (){
		au.volume = otherParticles.particleCount * volumePerParticle;
	}
}
