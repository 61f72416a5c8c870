/*
 * Keeps every object it creates in one list and hands one out when the reuser predicate says it is
 * free, creating and adding a new one otherwise. The initializer runs only when an object is
 * handed out, never at creation. Nothing marks an object as taken, so the reuser must judge that
 * from the object's own state, or the same object can be handed out twice.
 */
using System;
using System.Collections.Generic;

namespace PelbeLor.Library
{
	public class ObjectPool<T>
	{
		public List<T> m_objectPoolList;

		private Func<T> m_creator;

		private Action<T> m_initilizer;

		private Action<T> m_destroyer;

		private Func<T, bool> m_reuser;

		public ObjectPool(int initializeCount, Func<T, bool> Reuser, Func<T> CreateFunc, Action<T> InitializeFunc, Action<T> Destroyer)
		{
			m_objectPoolList = new List<T>();
			m_creator = CreateFunc;
			m_initilizer = InitializeFunc;
			m_destroyer = Destroyer;
			m_reuser = Reuser;
			CreatePoolObject(initializeCount);
		}

		public void CreatePoolObject(int count)
		{
			for (int i = 0; i < count; i++)
			{
				createPoolObject();
			}
		}

		private T createPoolObject()
		{
			T newObject = m_creator();
			m_objectPoolList.Add(newObject);
			return newObject;
		}

		/// <summary>
		/// Scans in creation order, and the first object the reuser accepts wins.
		/// </summary>
		public T PopObject()
		{
			foreach (T pooledObject in m_objectPoolList)
			{
				if (m_reuser(pooledObject))
				{
					m_initilizer(pooledObject);
					return pooledObject;
				}
			}
			T newObject = createPoolObject();
			m_initilizer(newObject);
			return newObject;
		}

		public void Clear()
		{
			foreach (T pooledObject in m_objectPoolList)
			{
				m_destroyer(pooledObject);
			}
			m_objectPoolList.Clear();
		}
	}
}
