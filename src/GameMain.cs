/*
 * An empty MonoBehaviour whose Start runs but does nothing.
 */
using UnityEngine;

public class GameMain : MonoBehaviour
{
	void Start ()
	{
	}
}
