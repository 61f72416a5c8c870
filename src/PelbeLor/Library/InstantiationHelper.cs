/*
 * Clones prefabs while keeping the prefab's name, and can attach the clone to a parent with an
 * identity local transform and the parent's layer. The static methods do the work; the
 * constructors run the same steps and keep the clone in NewGameObject. With applyChildrenLayer
 * set, the layer is pushed down to every descendant; otherwise only the root object takes it.
 */
using UnityEngine;

namespace PelbeLor.Library
{
	public class InstantiationHelper
	{
		private GameObject m_gameObject;

		public GameObject NewGameObject => m_gameObject;

		public InstantiationHelper(GameObject prefab)
		{
			m_gameObject = Instantiate(prefab);
		}

		public InstantiationHelper(GameObject prefab, Transform parent)
		{
			m_gameObject = SetParent(Instantiate(prefab), parent);
		}

		public static GameObject Instantiate(GameObject prefab)
		{
			GameObject gameObject = Object.Instantiate(prefab);
			// Object.Instantiate adds a "(Clone)" suffix to the name; copying the prefab name
			// keeps name-based lookups working.
			gameObject.name = prefab.name;
			return gameObject;
		}

		public static GameObject Instantiate(GameObject prefab, Transform parent, bool applyChildrenLayer = false)
		{
			return SetParent(Instantiate(prefab), parent, applyChildrenLayer);
		}

		public static T Instantiate<T>(GameObject prefab, Transform parent, bool applyChildrenLayer = false)
		{
			return SetParent(Instantiate(prefab), parent, applyChildrenLayer).GetComponent<T>();
		}

		public static GameObject SetParent(GameObject go, Transform parent, bool applyChildrenLayer = false)
		{
			// SetParent without worldPositionStays=false keeps the world transform, so the local
			// values are reset afterwards to put the object at the parent's origin with unit
			// scale.
			go.transform.SetParent(parent);
			go.transform.localScale = Vector3.one;
			go.transform.localPosition = Vector3.zero;
			go.transform.localEulerAngles = Vector3.zero;
			if (applyChildrenLayer)
			{
				SetLayerRecursively(go, parent.gameObject.layer);
			}
			else
			{
				go.layer = parent.gameObject.layer;
			}
			return go;
		}

		public static void SetLayerRecursively(GameObject go, int newLayer)
		{
			if (null == go)
			{
				return;
			}
			go.layer = newLayer;
			// Enumerating a Transform yields only its direct children; the recursion reaches
			// deeper levels.
			foreach (Transform item in go.transform)
			{
				if (null != item)
				{
					SetLayerRecursively(item.gameObject, newLayer);
				}
			}
		}
	}
}
