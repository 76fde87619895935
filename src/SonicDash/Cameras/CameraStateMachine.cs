/*
 * Picks the camera for each phase of a run. SetState records the state, takes the entry configured
 * for it, and passes CameraController a proxy chosen for the current team character along with
 * that entry's transition. The intro cutscene skips the table: its proxy comes from the caller.
 */
using SonicDash.Player;
using UnityEngine;

namespace SonicDash.Cameras
{
    public enum CameraStates
    {
        Following,
        EnerBeamFollowing,
        Dashing,
        IntroCutscene
    }

    /// <summary>
    /// Which camera the run uses: each state has its proxies (the first one supporting the
    /// current runner is used) and the transition into it, handed to the CameraController.
    /// </summary>
    public class CameraStateMachine : Singleton<CameraStateMachine>
    {
        [System.Serializable]
        public class StateCamera
        {
            public CameraStates m_state;
            public CameraProxy[] m_proxies;
            public CameraTransition m_transition;
        }

        [SerializeField]
        private StateCamera[] m_stateCameras;

        [SerializeField]
        private CameraTransition m_introCutsceneTransition;

        private CameraStates m_state = CameraStates.Following;

        public void SetState(CameraStates state)
        {
            // The state is recorded even when no entry matches, so IsInState reports it while the
            // camera keeps its previous proxy.
            m_state = state;
            foreach (StateCamera stateCamera in m_stateCameras)
            {
                // If several entries share a state, only the first is ever used.
                if (stateCamera.m_state == state)
                {
                    CameraController.Instance.setProxy(FindProxy(stateCamera.m_proxies), stateCamera.m_transition);
                    return;
                }
            }
        }

        public bool IsInState(CameraStates state)
        {
            return m_state == state;
        }

        public void SetIntroCutsceneState(CameraProxy proxy)
        {
            m_state = CameraStates.IntroCutscene;
            CameraController.Instance.setProxy(proxy, m_introCutsceneTransition);
        }

        private CameraProxy FindProxy(CameraProxy[] proxies)
        {
            Character character = Team.Instance != null ? Team.Instance.CurrentCharacter : null;
            foreach (CameraProxy proxy in proxies)
            {
                // With no team or no current character, the first proxy is taken outright.
                if (character == null || proxy.isCharacterSupported(character.GetCharacterType()))
                {
                    return proxy;
                }
            }
            // If no proxy supports the character, the first one is used; an empty list yields
            // null, which is passed to setProxy as it is.
            return proxies.Length > 0 ? proxies[0] : null;
        }
    }
}
