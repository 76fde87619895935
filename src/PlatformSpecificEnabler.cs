public class PlatformSpecificEnabler : UnityEngine.MonoBehaviour
{
	public enum Platform
	{
		Android,
		iOS
	}

	[UnityEngine.SerializeField]
	private Platform m_platform;

	private void Awake()
	{
		Platform tAndroid = Platform.Android;

#if UNITY_IPHONE
		tAndroid = Platform.iOS;
#endif

		this.gameObject.SetActive(m_platform == tAndroid);
	}
}
