/*
 * Holds, as constants, the two preprocessor symbol names that the Conditional attributes elsewhere
 * use.
 */
using UnityEngine;

public class HLDebug 
{
	public const string DebugConditional = "BUILD_DEVELOPMENT";
	public const string EditorConditional = "UNITY_EDITOR";
}
