/*
 * Tints a UI Image with a fixed colour for each character. OnEnable reads the character in
 * PlayerState slot 1 and colours this GameObject's Image, while the static Colourise can be called
 * directly with any Image and character. The colours are public static fields, so changing one
 * affects every later call from any instance.
 */
using UnityEngine;
using SonicDash.Constants;

namespace SonicDash.UI
{
	public class TeamColouriser : MonoBehaviour
	{
        // Default
        public static Color s_sonicColour = new Color(0.0f, (0x28 / 255.0f), (0x76 / 255.0f), 1);
        /// <summary>
        /// Each channel is a byte from 0x00 to 0xFF divided by 255 to fit Unity's 0..1 range; 0xF3
        /// becomes about 0.953.
        /// </summary>
        public static Color s_tailsColour = new Color((0xF3 / 255.0f), (0x91 / 255.0f), (0x0A / 255.0f), 1);
        public static Color s_knucklesColour = new Color((0xE2 / 255.0f), (0x00 / 255.0f), (0x4F / 255.0f), 1);
        public static Color s_amyColour = new Color((0xDD / 255.0f), (0x66 / 255.0f), (0xA1 / 255.0f), 1);
        public static Color s_sticksColour = new Color((0x40 / 255.0f), (0x66 / 255.0f), (0x18 / 255.0f), 1);

		public void OnEnable()
		{
			UnityEngine.UI.Image image = gameObject.GetComponent<UnityEngine.UI.Image>();
			
			// Only slot 1 of PlayerState decides the colour here.
			CharacterDefines.Type characterChoice = PlayerState.Instance.GetCharacterSlot(1);
			Colourise(image, characterChoice);
		}
		
		public static void Colourise(UnityEngine.UI.Image image, CharacterDefines.Type currentCharacter)
		{
            switch (currentCharacter)
            {
				case CharacterDefines.Type.Sonic:
				{
                    image.color = s_sonicColour;
                    break;
				}
				case CharacterDefines.Type.Tails:
				{
                    image.color = s_tailsColour;
                    break;
				}
				case CharacterDefines.Type.Knuckles:
				{
                    image.color = s_knucklesColour;
                    break;
				}
				case CharacterDefines.Type.Amy:
				{
                    image.color = s_amyColour;
                    break;
				}
				case CharacterDefines.Type.Sticks:
				{
                    image.color = s_sticksColour;
                    break;
				}
                // Shadow, and any type without its own case, falls back to the Sonic colour.
                case CharacterDefines.Type.Shadow:
                {
                    image.color = s_sonicColour;
                    break;
                }
				default:
				{
                    image.color = s_sonicColour;
                    break;
				}
            }
		}
	}
}
