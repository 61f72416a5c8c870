/*
 * Aims the emitter at m_target and tunes emission so particles cover exactly the distance to it
 * within their lifetime, exposing that time as TravelTime.
 */
using UnityEngine;

public class ParticleShooter : MonoBehaviour
{
	public ParticleSystem m_particleSystem;

	public Transform m_target;

	private ParticleSystem.Particle[] m_particles;

	public float m_travelDistance;

	private float m_travelTime;

	public float TravelTime
	{
		get
		{
			return this.m_travelTime;
		}
	}

	public void Shoot()
	{
		base.transform.LookAt(this.m_target);
		this.m_travelDistance = Vector3.Distance(this.m_target.transform.position, base.transform.position);
		if (Mathf.Approximately(this.m_travelDistance, 0f))
		{
			return;
		}
		this.m_particleSystem.emissionRate = this.m_travelDistance / 25f;
		// Speed is distance over lifetime, so the travel time below equals startLifetime. Example:
		// distance 50, lifetime 2 gives emission rate 2, speed 25, travel time 2. A near-zero
		// distance returns early and keeps the previous values.
		this.m_particleSystem.startSpeed = this.m_travelDistance / this.m_particleSystem.startLifetime;
		this.m_travelTime = this.m_travelDistance / this.m_particleSystem.startSpeed;
		this.m_particles = new ParticleSystem.Particle[this.m_particleSystem.maxParticles];
	}
}
