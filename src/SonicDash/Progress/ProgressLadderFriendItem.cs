using UnityEngine;
using UnityEngine.UI;

namespace SonicDash.Progress
{
	/// <summary>
	/// A marker on the progress ladder for one player: their name and picture, placed at their XP.
	/// </summary>
	public class ProgressLadderFriendItem : MonoBehaviour
	{
		[SerializeField] private Text m_userLabel;
		[SerializeField] private Image m_userImage;
		[SerializeField] private Sprite m_defaultUserImage;

		private Texture2D m_userTexture;

		public int XP { get; set; }

		/// <summary>
		/// A missing picture shows the default one.
		/// </summary>
		public Texture2D UserImage
		{
			get { return m_userTexture; }
			set
			{
				m_userTexture = value;
				if (m_userImage != null)
				{
					m_userImage.sprite = value != null
						? Sprite.Create(value, new Rect(0, 0, value.width, value.height), new Vector2(0.5f, 0.5f))
						: m_defaultUserImage;
				}
			}
		}

		public void ChangeParent(GameObject parent)
		{
			transform.SetParent(parent.transform, false);
		}

		public void SetPositionRelativeToParent(Vector3 position)
		{
			transform.localPosition = position;
		}

		public void SetUserLabel(string label)
		{
			if (m_userLabel != null)
			{
				m_userLabel.text = label;
			}
		}
	}
}
