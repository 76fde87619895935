/*
 * Declares an empty Currency singleton component with no members of its own.
 */
using UnityEngine;

using SonicDash.Constants;

namespace SonicDash.Inventory
{
	public class Currency : MonoSingleton<Currency>
	{
	}
}
