/*
 * Moves, rotates, rescales and resizes this object's RectTransform for a character whenever the
 * base class reports a character change. The base class finds the character from parent team-swap
 * information or the slot, and on enable it calls the typed overload. Each transform value is the
 * sum of the shared default entry and the entry for the character, so the per-character array
 * holds deltas. The array is indexed by the character's enum value, and the m_character field is
 * not consulted.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Lorsalio.UI;
using SonicDash.Constants;
using SonicDash.Player.Components;
using SonicDash.Utils;

namespace SonicDash.UI
{
    /// <summary>
    /// Script that shifts position, rotation, pivot, and scale UI components.
    /// </summary>
    [RequireComponent(typeof(PropertyBinding))]
    [RequireComponent(typeof(RectTransform))]
    public class BoundImageOffsets : BoundPropertyModifier
    {
        #region internal classes

        /// <summary>
        /// Internal property for defining UI component offsets .
        /// </summary>
        [Serializable]
        protected class PropertyOffset
        {
            /// <summary>
            /// Reference character.
            /// </summary>
            public CharacterDefines.Type m_character;
            /// <summary>
            /// Each field is added to the same field of m_defaultValues. For example, a default
            /// yPosition of 10 plus an offset of -4 gives an anchored y of 6.
            /// </summary>
            public float m_xPosition;
            public float m_yPosition;
            public float m_rotation;
            /// <summary>
            /// A new entry starts with every field at zero. The default entry's scale therefore has
            /// to be set, or the result is a scale of 0 that hides the element.
            /// </summary>
            public float m_xScale;
            public float m_yScale;
            public float m_xAnchorMin;
            public float m_xAnchorMax;
            public float m_yAnchorMin;
            public float m_yAnchorMax;
            public float m_xPivot;
            public float m_yPivot;
            public float m_width;
            public float m_height;
        }
        #endregion

        #region local variables
        /// <summary>
        /// Defines the default, or delta, value.
        /// </summary>
        [SerializeField]
        private PropertyOffset m_defaultValues = new PropertyOffset();

        /// <summary>
        /// Property offsets.
        /// </summary>
        [SerializeField]
        private PropertyOffset[] m_offsets = new PropertyOffset[EnumUtilities.GetCount<CharacterDefines.Type>()];
        #endregion

        /// <summary>
        /// Function called when the character is changed.
        /// </summary>
		public override void OnCharacterChange()
        {
            // Runs the base lookup, which ends in the typed overload only when a character source
            // is found.
            base.OnCharacterChange();
        }

        /// <summary>
        /// Function called when the character is changed.
        /// </summary>
        /// <param name="character">Character to change to.</param>
        public override void OnCharacterChange(CharacterDefines.Type character)
        {
            RectTransform rectTransform = GetComponent<RectTransform>();
            // An enum value at or beyond the length of m_offsets throws IndexOutOfRangeException,
            // so the array needs an entry for every value used.
            int index = (int)character;
            rectTransform.anchoredPosition = new Vector2(m_defaultValues.m_xPosition + m_offsets[index].m_xPosition,
                m_defaultValues.m_yPosition + m_offsets[index].m_yPosition);
            // The X and Y Euler angles are kept; only the Z rotation is replaced.
            rectTransform.localEulerAngles = new Vector3(rectTransform.localEulerAngles.x, rectTransform.localEulerAngles.y,
                m_defaultValues.m_rotation + m_offsets[index].m_rotation);
            // Z scale is fixed at 1.
            rectTransform.localScale = new Vector3(m_defaultValues.m_xScale + m_offsets[index].m_xScale, 
                m_defaultValues.m_yScale + m_offsets[index].m_yScale, 1.0f);
            rectTransform.pivot = new Vector2(m_defaultValues.m_xPivot + m_offsets[index].m_xPivot,
                m_defaultValues.m_yPivot + m_offsets[index].m_yPivot);
            rectTransform.anchorMin = new Vector2(m_defaultValues.m_xAnchorMin + m_offsets[index].m_xAnchorMin,
                m_defaultValues.m_yAnchorMin + m_offsets[index].m_yAnchorMin);
            rectTransform.anchorMax = new Vector2(m_defaultValues.m_xAnchorMax + m_offsets[index].m_xAnchorMax,
                m_defaultValues.m_yAnchorMax + m_offsets[index].m_yAnchorMax);
            // sizeDelta equals width and height only when the anchors meet. With stretched anchors
            // it is the size added to the anchor span.
            rectTransform.sizeDelta = new Vector2(m_defaultValues.m_width + m_offsets[index].m_width,
                m_defaultValues.m_height + m_offsets[index].m_height);
        }
    }
}
