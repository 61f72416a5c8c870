using UnityEngine;

/// <summary>
/// On every effect instance of EffectManager. The effect turns itself off after its life time, or
/// earlier when it gets SendMessage("Disable"); an inactive effect is free for the next
/// ShowEffect.
/// </summary>
public class EffectObject : MonoBehaviour
{
	/// <summary>
	/// Seconds the effect stays on.
	/// </summary>
	[SerializeField]
	private float m_lifeTime = 2f;

	private float m_remainTime;

	private void OnEnable()
	{
		m_remainTime = m_lifeTime;
	}

	private void Update()
	{
		m_remainTime -= Time.deltaTime;
		if (m_remainTime <= 0f)
		{
			Disable();
		}
	}

	public void Disable()
	{
		gameObject.SetActive(false);
	}
}
