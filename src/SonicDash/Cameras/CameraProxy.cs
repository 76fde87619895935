/*
 * Marks a camera placement for the camera controller. It holds a field of view and a bit mask of
 * supported character types, checked by the character's enum index.
 */
using SonicDash.Constants;
using SonicDash.Utils;
using UnityEngine;

namespace SonicDash.Cameras
{
    public class CameraProxy : MonoBehaviour
    {
        [BitMaskNonFlags(typeof(CharacterDefines.Type))]
        [SerializeField]
        private BitFlags32 m_characterFilter;

        [Range(1f, 180f)]
        [SerializeField]
        private float m_fieldOfView = 90.0f;

        public bool isCharacterSupported(CharacterDefines.Type character)
        {
            return m_characterFilter.isIndexSet((int)character);
        }

        public float getFieldOfView()
        {
            return m_fieldOfView;
        }
    }
}
