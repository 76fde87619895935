/*
 * An overlay page that shows a sprite, a localised feedback message and a tinted background for
 * two events: a free revive and banked rings. Awake stores the background's colour as set up in
 * the scene. Each setup method multiplies that stored colour by the requested tint, not the
 * current colour, so repeated setups do not compound.
 */
using UnityEngine;
using Lorsalio.Localisation;
using UnityEngine.UI;

namespace SonicDash.UI.Content
{
    public class SpriteBehaviourOverlay : OverlayPage
    {
        [SerializeField]
        private Text m_behaviourText;
        [SerializeField]
        private Image m_spriteImage;
        [SerializeField]
        private Image m_backgroundImage;
        private Color m_initialBackgroundColour = Color.white;

        protected override void Awake()
        {
            base.Awake();

            // Must run before either setup method, because both read the stored colour.
            m_initialBackgroundColour = m_backgroundImage.color;
        }

        public void SetUpFreeReviveOverlay(Sprite spriteImage, Color backgroundColour, int revivesUsed, int initialNumRevives)
        {
            m_spriteImage.sprite = spriteImage;
            // The localised text is used as a format template; revivesUsed and initialNumRevives
            // fill placeholders {0} and {1} in that order.
            m_behaviourText.text = string.Format(HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_SPRITE_REVIVE_FEEDBACK), revivesUsed, initialNumRevives);

            // Colours multiply per channel: a stored white (1,1,1,1) times (1,0.5,0,1) gives
            // (1,0.5,0,1).
            m_backgroundImage.color = m_initialBackgroundColour * backgroundColour;
        }

        public void SetUpRingsBankedOverlay(Sprite spriteImage, Color backgroundColour, int numRingsBanked)
        {
            m_spriteImage.sprite = spriteImage;
            m_behaviourText.text = string.Format(HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_SPRITE_RINGS_BANKED_FEEDBACK), numRingsBanked);

            m_backgroundImage.color = m_initialBackgroundColour * backgroundColour;
        }
    }
}
