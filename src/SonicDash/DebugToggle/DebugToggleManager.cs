/*
 * Singleton component with no members beyond its MonoSingleton base.
 */
using UnityEngine;

namespace SonicDash.DebugToggle
{
	public class DebugToggleManager : MonoSingleton<DebugToggleManager>
	{
	}
}
