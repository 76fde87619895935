using UnityEngine;
using System;//EventArgs
using System.Collections;//AndroidJavaClass

namespace AlleLor {
/// <summary>
/// Placeholder so that callers can initialise social features on this platform.
/// </summary>
public class Social {
	public static void Init() {
	}
}
}// namespace AlleLor
