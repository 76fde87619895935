/// <summary>
/// Opens the serialized url through Application.OpenURL each time LaunchLink is called.
/// </summary>
public class OpenURL : UnityEngine.MonoBehaviour
{
	[UnityEngine.SerializeField]
	private string url = string.Empty;

	public void LaunchLink()
	{
		UnityEngine.Application.OpenURL(url);
	}
}
