/*
 * Pulls every live particle of the attached ParticleSystem straight toward target each frame, at
 * most speed × deltaTime units, reading into a fresh buffer and writing back only the live count.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class ParticleAttractorMove : MonoBehaviour 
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
			// MoveTowards never overshoots, so particles settle on the target.
			m_Particles[i].position = Vector3.MoveTowards(m_Particles[i].position, target.position, step);
		}
		
		ps.SetParticles(m_Particles, numParticlesAlive);
	}
}
