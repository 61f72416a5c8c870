using System.Collections.Generic;
using PelbeLor.Library;
using UnityEngine;

/// <summary>
/// Shows pooled effects. Each EffectType has its own pool of instances of the prefab
/// "Prefabs/Effect/{type}"; an instance is free again once it is inactive (see DisableAfterTime).
/// The instances live under this manager, so they survive scene loads.
/// </summary>
public class EffectManager : TMonoSingleton<EffectManager>
{
	private const string m_kEffectPath = "Prefabs/Effect/{0}";

	private Dictionary<EffectType, ObjectPool<GameObject>> m_effectPoolDict;

	public override void Initialize()
	{
		m_effectPoolDict = new Dictionary<EffectType, ObjectPool<GameObject>>();
	}

	public override void Destroy()
	{
		foreach (ObjectPool<GameObject> pool in m_effectPoolDict.Values)
		{
			pool.Clear();
		}
		m_effectPoolDict.Clear();
	}

	/// <summary>
	/// Shows the effect where it was last placed (at first, at the world origin).
	/// </summary>
	public GameObject ShowEffect(EffectType type)
	{
		return getPool(type).PopObject();
	}

	/// <summary>
	/// Shows the effect at the world position of the target.
	/// </summary>
	public GameObject ShowEffect(EffectType type, Transform target)
	{
		return ShowEffect(type, target.position);
	}

	/// <summary>
	/// Shows the effect at a world position.
	/// </summary>
	public GameObject ShowEffect(EffectType type, Vector3 position)
	{
		GameObject effect = getPool(type).PopObject();
		effect.transform.position = position;
		return effect;
	}

	private ObjectPool<GameObject> getPool(EffectType type)
	{
		ObjectPool<GameObject> pool;
		if (m_effectPoolDict.TryGetValue(type, out pool) == false)
		{
			GameObject prefab = Resources.Load<GameObject>(string.Format(m_kEffectPath, type.ToString()));
			pool = new ObjectPool<GameObject>(0,
				effect => effect != null && effect.activeSelf == false,
				() => createEffect(prefab, type),
				effect => effect.SetActive(true),
				effect => Object.Destroy(effect));
			m_effectPoolDict.Add(type, pool);
		}
		return pool;
	}

	private GameObject createEffect(GameObject prefab, EffectType type)
	{
		GameObject effect = Object.Instantiate(prefab);
		effect.name = type.ToString();
		effect.transform.SetParent(transform, false);
		if (effect.GetComponent<DisableAfterTime>() == null)
		{
			effect.AddComponent<DisableAfterTime>();
		}
		effect.SetActive(false);
		return effect;
	}
}
