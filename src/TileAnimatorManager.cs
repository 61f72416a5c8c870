using System.Collections.Generic;
using PelbeLor.Library;
using UnityEngine;

/// <summary>
/// Animator controllers of the board's tiles by kind, colour and count, loaded from Resources
/// "Animators/Tile/" on first use and cached by name.
/// </summary>
public class TileAnimatorManager : TMonoSingleton<TileAnimatorManager>
{
	private const string m_kAnimatorPath = "Animators/Tile/{0}_{1}_{2}";

	private Dictionary<string, RuntimeAnimatorController> m_animatorCache;

	public override void Initialize()
	{
		m_animatorCache = new Dictionary<string, RuntimeAnimatorController>();
	}

	public override void Destroy()
	{
		m_animatorCache.Clear();
	}

	public RuntimeAnimatorController GetAnimator(TileKind kind, TileColorInfo color, int count)
	{
		string path = string.Format(m_kAnimatorPath, kind.ToString(), color.ToString(), count);
		RuntimeAnimatorController controller;
		if (m_animatorCache.TryGetValue(path, out controller) == false)
		{
			controller = Resources.Load<RuntimeAnimatorController>(path);
			m_animatorCache.Add(path, controller);
		}
		return controller;
	}
}
