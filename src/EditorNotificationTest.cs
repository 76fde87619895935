/*
 * Declares an empty singleton component with no state or behaviour of its own.
 */
using SonicDash;
using UnityEngine;

public class EditorNotificationTest : MonoSingleton<EditorNotificationTest>
{	
}
