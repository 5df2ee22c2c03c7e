/*
 * Keeps every live particle inside a box the size of the shape module's scale, centred on this
 * transform, by wrapping positions that leave one face to the opposite face. Example: with a width
 * of 10, a particle 12 units from the box's low edge moves to 2. The buffer is sized to
 * maxParticles once, in Awake.
 */
using UnityEngine;

public class BoundedParticleSystem : MonoBehaviour {

	private ParticleSystem pSystem;
	private ParticleSystem.Particle[] particles;
	private Transform xForm;

	private void Awake() 
	{
		xForm = transform;
		Initialize ();
	}

	private void LateUpdate()
	{
		Vector3 bounds = pSystem.shape.scale;
		Vector3 halfBounds = bounds * 0.5f;
		// This is the box's minimum corner, not its centre.
		Vector3 center = xForm.position - halfBounds;
		int amountOfParticles = pSystem.GetParticles(particles);
		for (int p = 0; p < amountOfParticles; p++) 
		{
			Vector3 particlePosition = particles[p].position - center;

			particlePosition.x = Mathf.Repeat(particlePosition.x, bounds.x);
			particlePosition.y = Mathf.Repeat(particlePosition.y, bounds.y);
			particlePosition.z = Mathf.Repeat(particlePosition.z, bounds.z);

			particles[p].position = particlePosition + center;
		}
		pSystem.SetParticles(particles, amountOfParticles);
	}

	private void Initialize()
	{
		if (pSystem == null) {
			pSystem = GetComponent<ParticleSystem>();
		}
		if (particles == null || particles.Length < pSystem.main.maxParticles) {
			particles = new ParticleSystem.Particle[pSystem.main.maxParticles];
		}
	}
}
