/*
 * Caches loaded assets under the string hash of their path. Asynchronous loads wait as
 * ResourceRequests until Update moves each finished one into the cache. Each synchronous Load
 * records its hash under the current scene, and these per-scene sets are stored in PlayerPrefs. On
 * a scene change, cached entries whose hash the next scene has not used before are dropped.
 * Initialize must run before Update or any load, since it creates the dictionaries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PelbeLor.Library
{
	public class ResourceManager : TMonoSingleton<ResourceManager>
	{
		private const string m_kResourceHashStringKey = "ResourceHashCodes";

		/// <summary>
		/// Values are the loaded assets, or null when Resources.Load found nothing at the path.
		/// </summary>
		private Dictionary<int, object> m_cachePool;

		private Dictionary<int, ResourceRequest> m_asyncPool;

		/// <summary>
		/// Maps a scene id (SceneType cast to int) to the path hashes loaded while that scene was
		/// current.
		/// </summary>
		private Dictionary<int, List<int>> m_resourceHashDataDict;

		/// <summary>
		/// Finished keys are collected first and removed after the loop, because removing from a
		/// Dictionary while enumerating it throws. The containment check prevents a duplicate-key
		/// exception if a synchronous Load cached the same path in the meantime.
		/// </summary>
		private void Update()
		{
			List<int> finishedKeys = null;
			Dictionary<int, ResourceRequest>.Enumerator enumerator = m_asyncPool.GetEnumerator();
			while (enumerator.MoveNext())
			{
				if (enumerator.Current.Value.isDone)
				{
					if (!m_cachePool.ContainsKey(enumerator.Current.Key))
					{
						addPool(enumerator.Current.Key, enumerator.Current.Value.asset);
					}
					finishedKeys = finishedKeys ?? new List<int>();
					finishedKeys.Add(enumerator.Current.Key);
				}
			}
			if (finishedKeys != null)
			{
				foreach (int item in finishedKeys)
				{
					m_asyncPool.Remove(item);
				}
			}
		}

		public override void Initialize()
		{
			m_cachePool = new Dictionary<int, object>();
			m_asyncPool = new Dictionary<int, ResourceRequest>();
			loadResourceHashCodes();
		}

		private void saveResourceHashCodes()
		{
			PlayerPrefs.SetString("ResourceHashCodes", Utility.BytesToBase64String(BinaryUtil<Dictionary<int, List<int>>>.Serialize(m_resourceHashDataDict)));
			PlayerPrefs.Save();
		}

		private void loadResourceHashCodes()
		{
			if (PlayerPrefs.HasKey("ResourceHashCodes"))
			{
				m_resourceHashDataDict = BinaryUtil<Dictionary<int, List<int>>>.Deserialize(Utility.Base64StringToBytes(PlayerPrefs.GetString("ResourceHashCodes")));
			}
			else
			{
				m_resourceHashDataDict = new Dictionary<int, List<int>>();
				saveResourceHashCodes();
			}
		}

		public override void Destroy()
		{
			Resources.UnloadUnusedAssets();
			GC.Collect();
		}

		/// <summary>
		/// Only the cache is checked, so a pending asynchronous load reports false until Update
		/// stores its result.
		/// </summary>
		public bool IsLoaded(string path)
		{
			return m_cachePool.ContainsKey(path.GetHashCode());
		}

		public T Load<T>(string path) where T : UnityEngine.Object
		{
			int hashCode = path.GetHashCode();
			addSecneResourceHashCode(hashCode);
			if (!m_cachePool.ContainsKey(hashCode))
			{
				load<T>(path);
			}
			// If the path was cached as a different asset type, this cast throws; a missing asset
			// yields null.
			return (T)m_cachePool[hashCode];
		}

		private void addSecneResourceHashCode(int hashCode)
		{
			m_resourceHashDataDict.TryGetValue((int)TMonoSingleton<SceneManager>.Instance.CurrentScene, out var sceneHashCodes);
			if (sceneHashCodes == null)
			{
				sceneHashCodes = new List<int>();
				m_resourceHashDataDict.Add((int)TMonoSingleton<SceneManager>.Instance.CurrentScene, sceneHashCodes);
			}
			if (!sceneHashCodes.Contains(hashCode))
			{
				sceneHashCodes.Add(hashCode);
			}
		}

		/// <summary>
		/// Example: if the next scene recorded hashes {A, B} and the cache holds {A, C}, C is
		/// dropped, A stays, and B is loaded again when needed. A scene with no record keeps the
		/// whole cache. Only the cache references are removed here; the assets themselves are not
		/// unloaded.
		/// </summary>
		public void ChangeSceneClearResources(SceneType nextScene)
		{
			saveResourceHashCodes();
			m_resourceHashDataDict.TryGetValue((int)nextScene, out var sceneHashCodes);
			if (sceneHashCodes != null)
			{
				List<int> unusedKeys = new List<int>();
				foreach (int key in m_cachePool.Keys)
				{
					if (!sceneHashCodes.Contains(key))
					{
						unusedKeys.Add(key);
					}
				}
				foreach (int item in unusedKeys)
				{
					m_cachePool.Remove(item);
				}
			}
		}

		private void load<T>(string path) where T : UnityEngine.Object
		{
			addPool(path.GetHashCode(), Resources.Load<T>(path));
		}

		private void addPool(int hashCode, object resource)
		{
			m_cachePool.Add(hashCode, resource);
		}

		/// <summary>
		/// Returns null when the path is already cached, the existing request when a load is
		/// pending, and otherwise starts a new load. Asynchronous loads are not recorded under the
		/// current scene.
		/// </summary>
		public ResourceRequest LoadAsync(string path)
		{
			int hashCode = path.GetHashCode();
			if (m_cachePool.ContainsKey(hashCode))
			{
				return null;
			}
			if (m_asyncPool.ContainsKey(hashCode))
			{
				return m_asyncPool[hashCode];
			}
			return loadAsync(path);
		}

		private ResourceRequest loadAsync(string path)
		{
			ResourceRequest resourceRequest = Resources.LoadAsync(path);
			m_asyncPool.Add(path.GetHashCode(), resourceRequest);
			return resourceRequest;
		}
	}
}
