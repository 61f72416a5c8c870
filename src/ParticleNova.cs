/*
 * Animates a particle system's start size, emission rate and shape radius from start values to end
 * values over m_time seconds. OnEnable resets all three and copies m_time into a DisableAfterTime
 * component if one is present. Update then interpolates all three each frame.
 */
using UnityEngine;

public class ParticleNova : MonoBehaviour
{
	[HideInInspector] public ParticleSystem m_particleSystem;
	public float m_startScale;
	public float m_randomScaleMultiplier;
	public float m_endScale;
	public float m_startEmitter;
	public float m_endEmitter;
	public float m_startRadius;
	public float m_endRadius;
	public float m_time;
	private float m_totalElapsedTime;

	private void Initialize()
	{
		if(m_particleSystem == null)
		{
			m_particleSystem = GetComponent<ParticleSystem>();
		}

		m_particleSystem.startSize = m_startScale; 
		var emission = m_particleSystem.emission; 
		emission.rate = new ParticleSystem.MinMaxCurve(){ constantMin = m_startEmitter, constantMax = m_startEmitter}; 
		var shape = m_particleSystem.shape ; 
		shape.radius = m_startRadius; 

		m_totalElapsedTime = 0.0f;

		var desActiveAfterTime_obj_forSkill = this.gameObject.GetComponent<DisableAfterTime>();
		if( desActiveAfterTime_obj_forSkill!= null )
		{
			desActiveAfterTime_obj_forSkill.m_time = m_time;
		}

	}

	void OnEnable()
	{
		Initialize();
	}

	void Update()
	{
		m_totalElapsedTime += Time.deltaTime;

		float elapsedTime = m_totalElapsedTime;
		float lifeTime = m_time;
		// Mathf.Lerp clamps t to 0..1, so after m_time the values hold at their end values. For
		// example, with m_time 2, after 0.5 seconds t is 0.25 and the size is a quarter of the way
		// from start to end.
		float t = elapsedTime/lifeTime;

		m_particleSystem.startSize =  Mathf.Lerp(m_startScale, m_endScale, t);
		var emission = m_particleSystem.emission; 
		var rate = Mathf.Lerp(m_startEmitter, m_endEmitter, t); 
		emission.rate = new ParticleSystem.MinMaxCurve(){ constantMin = rate, constantMax = rate};
		var shape = m_particleSystem.shape; 
		shape.radius = Mathf.Lerp(m_startRadius,   m_endRadius,   t); 
	}
}
