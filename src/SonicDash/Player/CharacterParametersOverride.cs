/*
 * Component holding one serialized CharacterParameters set, editable in the Inspector.
 */
using UnityEngine;

namespace SonicDash.Player
{
    public class CharacterParametersOverride : MonoBehaviour
    {
        [SerializeField]
        public CharacterParameters m_characterParameters;
    }
}
