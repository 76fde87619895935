using SonicDash.Constants;
using SonicDash.Player;
using UnityEngine;

namespace SonicDash.UI.Content
{
    /// <summary>
    /// The team swap's picker on the ingame_switch overlay: a button for each lane that holds a
    /// runner, whose press picks that lane for Team's swap.
    /// </summary>
    public class IngameHUDCharacterSwitcher : MonoBehaviour
    {
        /// <summary>
        /// The lanes' buttons, indexed by lane (Left, Middle, Right).
        /// </summary>
        [SerializeField]
        private GameObject[] m_laneButtons = new GameObject[3];

        /// <summary>
        /// Called as the overlay shows: only the lanes with a runner offer a button.
        /// </summary>
        public void ShowTeam()
        {
            for (int lane = 0; lane < m_laneButtons.Length; ++lane)
            {
                m_laneButtons[lane].SetActive(MonoSingleton<Team>.Instance.GetCharacterType(lane) != CharacterDefines.Type.None);
            }
        }

        /// <summary>
        /// A lane's button: picks that lane's runner, whom the overlay's Selected_ values then
        /// show.
        /// </summary>
        public void SwitchCharacter(int lane)
        {
            TeamSwapInformation.SelectedSlot(lane);
            Team.SwitchCharacter(lane);
        }
    }
}
