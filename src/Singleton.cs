/// <summary>
/// Every constructed instance overwrites Instance, so the last one created wins; WaitOnInstance
/// yields each frame until Instance is set.
/// </summary>
public class Singleton<T> : UnityEngine.MonoBehaviour where T : UnityEngine.MonoBehaviour
{
	public static T Instance { get; protected set; }

	public static System.Collections.IEnumerator WaitOnInstance()
	{
		while (Instance == null)
		{
			yield return null;
		}
	}

	public Singleton()
	{
		Instance = this as T;
	}
}
