using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class ParticleAttractorSelf : MonoBehaviour 
{
	ParticleSystem ps;
	ParticleSystem.Particle[] m_Particles;
	int numParticlesAlive;

	public float speed = 5.0f;

	void Start()
	{
		ps = GetComponent<ParticleSystem>();
	}
	void Update()
	{
		// Sized one past maxParticles, so index i + 1 below stays inside the array even when
		// every particle is alive.
		m_Particles = new ParticleSystem.Particle[ps.main.maxParticles + 1];
		numParticlesAlive = ps.GetParticles(m_Particles);
		float step = speed * Time.deltaTime;
		
		for (int i = 0; i < numParticlesAlive; i++)
		{
			// Slerps toward the next particle's position; step is not clamped to 0–1.
			m_Particles[i].position = Vector3.SlerpUnclamped(m_Particles[i].position, m_Particles[i + 1].position, step);
		}
		
		ps.SetParticles(m_Particles, numParticlesAlive);
	}
}
