using UnityEngine;
using UnityEngine.UI;
using SonicDash.Sprites;

namespace SonicDash.UI
{
	/// <summary>
	/// A sprite carousel element: the sprite it stands for, and its image.
	/// </summary>
	public class SpriteSelectionButton : MonoBehaviour
	{
		public SpriteDefinition m_sprite;

		[SerializeField]
		private Image m_image;

		private void Start()
		{
			Sprites.Sprite sprite = SpriteDatabase.Instance.GetSprite( m_sprite );
			if ( m_image != null && sprite != null )
			{
				m_image.sprite = sprite.CreateInstance().DisplayImage;
			}
		}
	}
}
