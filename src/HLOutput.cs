/*
 * Wraps Unity's Debug logging so that each message is prefixed with the current frame number.
 * Every call, argument evaluation included, is compiled out unless BUILD_DEVELOPMENT is defined,
 * even in the editor.
 */
using UnityEngine;
using System.Diagnostics;

public class HLOutput : MonoBehaviour 
{
    const bool AddFrameCount = true;

    [Conditional("BUILD_DEVELOPMENT")]
    public static void Log(object message)
    {
        UnityEngine.Debug.Log (Process(message));
    }
    [Conditional("BUILD_DEVELOPMENT")]
    public static void Log(object message, UnityEngine.Object context)
	{
		UnityEngine.Debug.Log (Process(message), context);
	}
    [Conditional("BUILD_DEVELOPMENT")]
	public static void LogWarning(object message)
	{
		UnityEngine.Debug.LogWarning (Process(message));
	}
    [Conditional("BUILD_DEVELOPMENT")]
	public static void LogWarning(object message, UnityEngine.Object context)
	{
		UnityEngine.Debug.LogWarning (Process(message), context);
	}
    [Conditional("BUILD_DEVELOPMENT")]
	public static void LogError(object message)
	{
		UnityEngine.Debug.LogError (Process(message));
	}
    [Conditional("BUILD_DEVELOPMENT")]
	public static void LogError(object message, UnityEngine.Object context)
	{
		UnityEngine.Debug.LogError (Process(message), context);
	}

    static private object Process(object message)
    {
        // The message is formatted as frame, colon, message: at frame 120 the message "Ready"
        // becomes "120: Ready", and a null message leaves nothing after the colon.
        return string.Format("{0}: {1}", Time.frameCount, message);
    }
}
