/*
 * Unity component that exposes a single GameObject prefab field to the inspector.
 */
using UnityEngine;

public class UIDraberoLayout : MonoBehaviour
{
	public GameObject PreFab;

	void Start()
	{
	}

	void Update()
	{
		
	}
}
