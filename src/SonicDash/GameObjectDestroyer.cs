/*
 * Destroys its own GameObject, on Awake or whenever Evaluate is called, if the configured feature
 * is reported unsupported.
 */
using UnityEngine;

namespace SonicDash
{
	public class GameObjectDestroyer : MonoBehaviour 
	{
		[SerializeField]
		private SupportedFeatures.FeatureType m_requiredFeature;

	
		private void Awake()
		{
			Evaluate();
		}

		public void Evaluate() 
		{
			if (SupportedFeatures.IsFeatureSupported(m_requiredFeature) == false)
			{
				Destroy(gameObject);
			}
		}
	}
}
