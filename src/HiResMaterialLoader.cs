/*
 * Declares a MonoBehaviour whose Awake and Update hooks do nothing.
 */
using UnityEngine;

public class HiResMaterialLoader : MonoBehaviour
{
	private void Awake()
	{
	}

	private void Update()
	{
	}
}
