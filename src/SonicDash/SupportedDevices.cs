/*
 * Classifies the running device into a tier from system memory, shader level, processor count and
 * graphics API version string. Every call to getCurrentDeviceType takes the Android detection
 * path.
 */
using UnityEngine;

namespace SonicDash
{
	public class SupportedDevices : MonoSingleton<SupportedDevices> 
	{
		/// <summary>
		/// Member order matters. SupportedFeatures uses the integer value as a bit index and
		/// SupportedShaderLOD uses it as an array index, so inserting or moving a member shifts
		/// both.
		/// </summary>
		public enum Type
		{
			iUnsupported,
		    iPhone4, 
			iPad2, 
			iPadMini1, 
		    iPhone4S,
			iPad3, 
			iPhone5, 
			iPod5, 
			iPad4, 
			iPadAir, 
			iPadMini2, 
			iPhone5S, 
			iPhone5C, 
            iPhone6,
            iPhone6Plus,
			iFuture,

			AndroidHi,
			AndroidMid,
			AndroidLo,
			AndroidUltraLo,

		};

		[SerializeField]
		private Type m_testAsDevice = Type.iPhone6Plus;

		[SerializeField]
		private int m_androidUltraLowMemoryCutOff = 300;


		public static Type getCurrentDeviceType ()
		{	
			return DetectAndroidType();
		}

		private static Type DetectAndroidType ()
		{
			int systemMemory = SystemInfo.systemMemorySize;
			int graphicsshaderlevel = SystemInfo.graphicsShaderLevel;
			
			if( systemMemory < MonoSingleton<SupportedDevices>.Instance.m_androidUltraLowMemoryCutOff )
			{
				return Type.AndroidUltraLo;
			}

			if ( systemMemory <= 1536 || graphicsshaderlevel  <= 20)
			{
				return Type.AndroidLo;
			}

			if ( SystemInfo.processorCount < 4 && SystemInfo.graphicsDeviceVersion.Contains("3.1") == false && SystemInfo.graphicsDeviceVersion.Contains("3.2") == false)
			{
				return Type.AndroidMid;
			}

			return Type.AndroidHi;
		} 

	}	
}
