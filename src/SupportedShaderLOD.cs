/*
 * Once SupportedDevices is ready, sets the global shader LOD to the array entry indexed by the
 * device tier's integer value. AndroidLo is 18, so an array with 18 or fewer entries leaves the
 * global LOD unchanged.
 */
using UnityEngine;
using System.Collections;

public class SupportedShaderLOD : MonoBehaviour {

	[SerializeField]
	private int[] m_shaderLods;

	protected void Awake ()
	{
		StartCoroutine(StartUp());
	}
	
	private IEnumerator StartUp()
	{
		// wait for supported devices to load
		yield return StartCoroutine(MonoSingleton<SonicDash.SupportedDevices>.WaitOnInstance());

		int gen = (int)SonicDash.SupportedDevices.getCurrentDeviceType();

		if ( gen < m_shaderLods.Length )
			Shader.globalMaximumLOD = m_shaderLods[gen];
	}
}
