/// <summary>
/// Makes the first instance of T to run Awake the shared Instance, and destroys the whole
/// GameObject of any later one, immediately when outside play mode. WaitOnInstance lets a coroutine
/// yield each frame until Instance is set.
/// </summary>
public class MonoSingleton<T> : UnityEngine.MonoBehaviour where T : UnityEngine.MonoBehaviour
{
	public static T Instance { get; private set; }

	public static System.Collections.IEnumerator WaitOnInstance()
	{
		while (Instance == null)
		{
			yield return null;
		}
	}

	protected virtual void Awake()
	{
		if (Instance == null)
		{
			Instance = this as T;
		}
		else
		{
			if (UnityEngine.Application.isPlaying)
			{
				UnityEngine.Object.Destroy(this.gameObject);
			}
			else
			{
				UnityEngine.Object.DestroyImmediate(this.gameObject);
			}
		}
	}

	public void DestoryInstance()
	{
		UnityEngine.Object.DestroyImmediate(Instance.gameObject);

		Instance = null;
	}
}
