/*
 * Each frame moves every live particle of the attached ParticleSystem toward target with
 * SlerpUnclamped, using speed × deltaTime as the fraction, then writes back only the live count.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class ParticleAttractorSpherical : MonoBehaviour 
{
	ParticleSystem ps;
	ParticleSystem.Particle[] m_Particles;
    public Transform target;
	int numParticlesAlive;

	public float speed = 5.0f;

	void Start()
	{
		ps = GetComponent<ParticleSystem>();
	}
	void Update()
	{
		m_Particles = new ParticleSystem.Particle[ps.main.maxParticles];
		numParticlesAlive = ps.GetParticles(m_Particles);
		float step = speed * Time.deltaTime;

		for (int i = 0; i < numParticlesAlive; i++)
		{
			// Slerp turns position vectors about the origin while blending their lengths, so paths
			// curve; a fraction above 1 passes the target.
			m_Particles[i].position = Vector3.SlerpUnclamped(m_Particles[i].position, target.position, step);
		}
		
		ps.SetParticles(m_Particles, numParticlesAlive);
	}
}
