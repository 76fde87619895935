/*
 * Declares four integer-backed codes numbered from zero in order, so Purchase is the default
 * value.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Xml.Serialization;

namespace Lorsalio {
	public enum ProvideContentSource : int {
		Purchase,
		Restored,
		Reward,
		Refunded
	}

}
