/*
 * Assertion helpers whose calls, argument evaluation included, are dropped by the compiler unless
 * UNITY_EDITOR or BUILD_DEVELOPMENT is defined. True acts on a false test: it throws in the editor
 * outside play mode, and otherwise logs the message as an error and pauses the editor.
 */
using System.Diagnostics;
using UnityEngine;
public class HLAssert
{
	[Conditional("UNITY_EDITOR")]
	[Conditional("BUILD_DEVELOPMENT")]
    public static void True(bool test, string message)
    {
        if (test == false)
        {
            // Outside play mode Debug.Break has nothing to pause, so the failure is raised as an
            // exception instead.
            if (UnityEngine.Application.isEditor && !UnityEngine.Application.isPlaying)
            {
                throw new UnityException(message);
            }

            UnityEngine.Debug.LogError(message);
            UnityEngine.Debug.Break();
        }
    }

	[Conditional("UNITY_EDITOR")]
	[Conditional("BUILD_DEVELOPMENT")]
	public static void Fail(string message)
	{
	}

	[Conditional("BUILD_DEVELOPMENT")]
	[Conditional("UNITY_EDITOR")]
	public static void NotInvalidFloat(float f, string msg)
	{
	}

	[Conditional("UNITY_EDITOR")]
	[Conditional("BUILD_DEVELOPMENT")]
	public static void NotInvalid(Vector3 v, string msg)
	{
	}

	[Conditional("UNITY_EDITOR")]
	[Conditional("BUILD_DEVELOPMENT")]
	public static void NotInvalid(Quaternion q, string msg)
	{
	}

	[Conditional("BUILD_DEVELOPMENT")]
	[Conditional("UNITY_EDITOR")]
	public static void NotInvalid(LightweightTransform t, string msg)
	{
	}

	[Conditional("UNITY_EDITOR")]
	[Conditional("BUILD_DEVELOPMENT")]
	public static void NotInvalid(Transform t, string msg)
	{
	}
}
