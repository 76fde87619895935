/*
 * Builds a table of which rendering and gameplay features are enabled on this device and sets
 * Unity's quality level from it. Awake starts a coroutine that waits for SupportedDevices, then
 * tests each configured feature's device bitmask against the current device tier. It then picks
 * MobileHi, MobileMed or MobileLo. Lookups return false for any feature that is not configured,
 * and for every feature until that coroutine finishes.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

namespace SonicDash
{
	[RequireComponent (typeof (SupportedDevices))]
	public class SupportedFeatures : MonoSingleton<SupportedFeatures> 
	{
		public enum FeatureType
		{
			HiResTextures = 0,
			Target60FPS,
			EnvironmentalProjectorShadows,
			DenseScenics,
			BounceLighting,
			LowEndParticles,
			HighEndParticles,
			TrackBendShader,
			MediumQualitySetting,
			HighQualitySetting,
			Ads,
			SkyboxEnabled,
			CharacterProjectorShadows,
			EmptyTrackPoolsAtStart,
			LowEndScenics,
			HighEndScenics,
			HighEndTrackPieces,
			DetailedUI
		};
		
		
		[Serializable]
		private class Feature
		{
			[SerializeField]
			public FeatureType m_featureType = FeatureType.LowEndParticles;
			
			/// <summary>
			/// Bit n stands for the device type whose integer value is n. Every type is selected by
			/// default, so a new entry is enabled on all devices.
			/// </summary>
			[BitMaskNonFlags(typeof(SupportedDevices.Type))]
			[SerializeField]
			public Utils.BitFlags32 m_supportedDevices = Utils.BitFlags32.AllSelectedNonFlags<SupportedDevices.Type>();
		};
		
		[SerializeField]
		private List<Feature> m_features;
		
		[SerializeField]
		private int m_memoryRequiredForBatchingAndCombining = 1024;
		
		
		
		// Internal
		private Dictionary<FeatureType, bool> m_supportedFeatures = new Dictionary<FeatureType, bool>();
		
		
		public static bool IsFeatureSupported(FeatureType type)
		{
			bool isSupported;
			if(	MonoSingleton<SupportedFeatures>.Instance != null &&
			    MonoSingleton<SupportedFeatures>.Instance.m_supportedFeatures.TryGetValue(type, out isSupported))
			{
				return isSupported;
			}
			
			return false;
		}
		
		public static bool IsBatchingAndCombiningSupported()
		{
			// Compares memory in megabytes with the threshold. With the default of 1024, a 1024 MB
			// device qualifies and a 1023 MB device does not.
			return SystemInfo.systemMemorySize >= MonoSingleton<SupportedFeatures>.Instance.m_memoryRequiredForBatchingAndCombining;
		}
		
		protected override void Awake()
		{
			base.Awake ();		

			StartCoroutine(StartUp());
		}

		private IEnumerator StartUp()
		{
			// wait for supported devices to load
			yield return StartCoroutine(MonoSingleton<SupportedDevices>.WaitOnInstance());
			
			for (int ii = 0; ii < m_features.Count; ++ii)
			{
				bool isSupported = m_features[ii].m_supportedDevices.isIndexSet((int)SupportedDevices.getCurrentDeviceType());
				// A feature type listed twice makes Add throw, which ends the coroutine before the
				// quality level is set.
				m_supportedFeatures.Add(m_features[ii].m_featureType, isSupported);
			}

			// Set Unity's quality level
			if (IsFeatureSupported(FeatureType.HighQualitySetting))
			{
				QualitySettings.SetQualityLevel(Array.IndexOf(QualitySettings.names, "MobileHi"));
			}
			else if (IsFeatureSupported(FeatureType.MediumQualitySetting))
			{
				QualitySettings.SetQualityLevel(Array.IndexOf(QualitySettings.names, "MobileMed"));
			}
			else
			{
				QualitySettings.SetQualityLevel(Array.IndexOf(QualitySettings.names, "MobileLo"));
			}
		}

	}	
}
