/*
 * Holds the shared per-character wiring: movement, animation and swap controllers, the rigidbody,
 * the character type, and two gates that other code reads. EnableInput gates input handling, and
 * Hibernate stops the swap controller's per-tick update. StartTeamSwap and SetActive both set
 * these two gates together.
 */
using UnityEngine;
using SonicDash.Constants;
using SonicDash.Track;
using SonicDash.Player.Components;

namespace SonicDash.Player
{
    public class CharacterBase : MonoBehaviour
    {
        #region Serialized Fields

	    [SerializeField]
        protected MainTrackMovementController       m_MainTrackMovementController;		// main movement controller
        [SerializeField]
        protected AnimationController               m_animationController;				// access to animation

	    protected CharacterDefines.Type 		    m_characterDefineType;
        protected CharacterSwapController           m_characterSwapController;
        protected bool                              m_characterInputEnabled;                      // should we listen to input

        protected Rigidbody                         m_rigidBody;
	    #endregion

        #region Accessors

        public bool EnableInput
	    {
		    // Reads false while the pause system reports paused, even if input was enabled; the
		    // stored flag is left as it is, so input comes back on unpause.
		    get { return m_characterInputEnabled && !MonoSingleton<PauseSystem>.Instance.IsPaused; }
            set { m_characterInputEnabled = value; } // should we listen to input
	    }
	
	    /// <summary>
	    /// CharacterSwapController skips its FixedUpdate while this is true, so its state machine
	    /// freezes until it is cleared.
	    /// </summary>
	    public bool Hibernate {get; set;}

        public MainTrackMovementController MainTrackMovementController
        {
            get { return m_MainTrackMovementController; }
        }

        public AnimationController AnimationController
        {
            get { return m_animationController; }
        }

        public Rigidbody CharacterRigidBody
        {
            get { return m_rigidBody; }
        }

        public CharacterSwapController SwapController
        {
            get { return m_characterSwapController; }
        }
        #endregion


        #region Public Utility
        public CharacterDefines.Type GetCharacterType()
	    {
		    return m_characterDefineType;
	    }
        public void SetCharType(CharacterDefines.Type charType)
	    {
		    m_characterDefineType = charType;
	    }

        /// <summary>
        /// Must run before StartTeamSwap, which calls the swap controller found here on the same
        /// GameObject.
        /// </summary>
        public void Start()
        {
            m_characterSwapController	= GetComponent<CharacterSwapController>();
        }

        /// <summary>
        /// Clears Hibernate first so the swap controller's FixedUpdate resumes and can act on the
        /// Prepare state it is put into, while input stays blocked for the swap.
        /// </summary>
        public void StartTeamSwap(TrackPiece.Lane lane)
        {	    
		    EnableInput = false;
		    Hibernate	= false;

            m_characterSwapController.StartSwap();
        }
        #endregion
        public void SetActive(bool active)
        {
            EnableInput = active;
            Hibernate = !active;
        }
    }
}
