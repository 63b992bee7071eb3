using UnityEngine;

public class CribParticles : MonoBehaviour {

	//Reference the Particles Gameobject
	public ParticleSystem Particles;
	
	//On Button Click, Play them particles
	public void PlayParticles()
	{
		Particles.Play();
	}
	
}
