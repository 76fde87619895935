using System;
using UnityEngine;
using UnityEngine.UI;
using SonicDash.Constants;
using SonicDash.Player.Components;
using SonicDash.Utils;

namespace SonicDash.UI
{
    /// <summary>
    /// Script that replaces the source of an Image UI component.
    /// </summary>
    [RequireComponent(typeof(Image))]
    [RequireComponent(typeof(PropertyBinding))]
    public class BoundImageReplacement : BoundPropertyModifier
    {
        #region classes

        /// <summary>
        /// Defines an image replacement property.
        /// </summary>
        [Serializable]
        protected class ImageReplacement
        {
            /// <summary>
            /// Reference character
            /// </summary>
            public CharacterDefines.Type m_character;

            /// <summary>
            /// What image to use when using character.
            /// </summary>
            public Sprite m_sprite;
        }
        #endregion

        #region local variables
        /// <summary>
        /// Reference to a property binding for this component.
        /// </summary>
        [SerializeField]
        private PropertyBinding m_propertyBinding;

        /// <summary>
        /// Reference to target image.
        /// </summary>
        private Image m_image;

        /// <summary>
        /// List of images to replace with depending on character.
        /// </summary>
        [SerializeField]
        private ImageReplacement[] m_replacementImages = new ImageReplacement[EnumUtilities.GetCount<CharacterDefines.Type>()];
        #endregion

        /// <summary>
        /// Called when when script is created.
        /// </summary>
        private new void Awake()
        {
            base.Awake();

            // Serialized references may be empty, so they fall back to components on the same
            // object.
            if (m_propertyBinding == null)
            {
                m_propertyBinding = GetComponent<PropertyBinding>();
            }

            if (m_image == null)
            {
                m_image = GetComponent<Image>();
            }

            // The binding is turned back on in Awake, OnEnable and OnDisable, so a binding
            // disabled for a replacement sprite never stays off across lifecycle changes.
            if (!m_propertyBinding.enabled)
            {
                m_propertyBinding.enabled = true;
            }
        }


        /// <summary>
        /// Called when script is enabled.
        /// </summary>
        private new void OnEnable()
        {
            if (!m_propertyBinding.enabled)
            {
                m_propertyBinding.enabled = true;
            }

            // The binding is re-enabled before base.OnEnable runs the character update, so a
            // character without a sprite can refresh from the binding.
            base.OnEnable();
        }

        /// <summary>
        /// Called when script is disabled.
        /// </summary>
        private void OnDisable()
        {
            if (!m_propertyBinding.enabled)
            {
                m_propertyBinding.enabled = true;
            }
        }

        /// <summary>
        /// Function called when the character is changed.
        /// </summary>
        public override void OnCharacterChange()
        {
            base.OnCharacterChange();
        }

        /// <summary>
        /// Function called when the character is changed.
        /// </summary>
        /// <param name="character">Character to change to.</param>
        public override void OnCharacterChange(CharacterDefines.Type character)
        {
            int index = (int)character;

            if (m_propertyBinding == null)
            {
                m_propertyBinding = GetComponent<PropertyBinding>();
            }

            // With no sprite for this character, the bound value is restored and pushed to the
            // image.
            if (m_replacementImages[index].m_sprite == null)
            {
                if (!m_propertyBinding.enabled)
                {
                    m_propertyBinding.enabled = true;
                }

                m_propertyBinding.UpdateTarget();
                return;
            }
            else if (m_characterInfo == null)
            {
                m_characterInfo = GetComponentInParent<TeamSwapCharacterInformation>();
            }

            // The binding is switched off so it does not overwrite the replacement sprite.
            m_propertyBinding.enabled = false;

            if (m_image == null)
            {
                m_image = GetComponent<Image>();
            }

            m_image.sprite = m_replacementImages[index].m_sprite;
        }
    }
}
