/*
 * Manages the three runners of a run, kept in lane-indexed slots where the Middle slot is always
 * the runner that gets input and the camera dummy. InitialiseCharacters fills the slots when a run
 * starts. A "StartTeamSwap" event then runs the PerformTeamSwap coroutine, which moves m_swapState
 * through Starting, Selecting and Ending. During that run it waits for SwitchCharacter to pick a
 * slot and for FreezeGame to clear m_waitingForFreeze, then moves the chosen slot into the middle.
 * The revive methods check and spend the current runner's revive allowances against per-run player
 * stats.
 */
using System.Collections;
using SonicDash.Constants;
using SonicDash.FTUE;
using SonicDash.Inventory;
using SonicDash.Track;
using SonicDash.Vip;
using UnityEngine;
using SonicDash.Cameras;
using SonicDash.UI;


namespace SonicDash.Player
{
    public class Team : MonoSingleton<Team>
    {
        /// <summary>
        /// Phases of PerformTeamSwap. A new swap can start only from None, and SwitchCharacter
        /// accepts a pick only during Selecting.
        /// </summary>
        public enum SwapState
        {
            None,
            Starting,
            Selecting,
            Ending
        }

        /// <summary>
        /// One slot holds the runner's type and its Character component. A slot that
        /// InitialiseCharacters skipped keeps a null character.
        /// </summary>
        private struct CharacterData
        {
            public CharacterDefines.Type m_type;
            public Character m_character;
        }

        private const int UnselectedIndex = -1;
        
        SwapState m_swapState;
        public int laneSelection = 1;      // Middle by default.
        bool m_waitingForFreeze;
        
        /// <summary>
        /// Indexed by slot 0 to 2, cast to TrackPiece.Lane. The Middle entry is the active runner,
        /// and a swap reorders the entries rather than moving the characters.
        /// </summary>
        CharacterData[] m_characters = new CharacterData[3];

        [SerializeField]
        Transform m_cameraDummy;
        [SerializeField]
        private float m_freezeFrameMinimumDuration = 1.0f;

        /// <summary>
        /// Holds the slot picked during selection, or -1 while nothing is picked. PerformTeamSwap
        /// polls it to leave the selecting phase.
        /// </summary>
        int m_selectedIndex = UnselectedIndex;

        /// <summary>
        /// Starts as an empty delegate so PerformTeamSwap can invoke it even when nothing has
        /// subscribed.
        /// </summary>
        public event System.Action m_transitionOnAnimationFinished = () => { };

        /// <summary>
        /// Reads the Middle slot, so after a swap it returns whichever runner SwapCharacterSlots
        /// moved there.
        /// </summary>
        public Character CurrentCharacter
        {
            get { return m_characters[(int)TrackPiece.Lane.Middle].m_character; }
        }

        public CharacterDefines.Type CurrentCharacterType
        {
            get { return m_characters[(int)TrackPiece.Lane.Middle].m_type; }
        }
        /// <summary>
        /// Lane to Type
        /// </summary>
        /// <param name="lane">TrackPiece.Lane.(Left/Middle/Right)</param>
        /// <returns>The Character Type</returns>
        public CharacterDefines.Type GetCharacterType(int lane)
        {
            // There is no range check, so lane must be 0, 1 or 2.
            return m_characters[lane].m_type;
        }
       
        public int SelectedSlot
        {
            get
            {
                return (int)m_selectedIndex;
            }
        }

        public SwapState TeamSwapState
        {
            get
            {
                return m_swapState;
            }
        }

        /// <summary>
        /// Both arrays must hold at least three entries, aligned by slot. Null characters are
        /// skipped and leave that slot unchanged. The Middle slot must be filled, because its
        /// Character is used below.
        /// </summary>
        public void InitialiseCharacters( GameObject[] characters, CharacterDefines.Type[] charTypes )
        {
            for ( int slot = 0; slot < m_characters.Length; ++slot )
            {
                if ( characters[slot] != null )
                {
                    characters[slot].transform.parent = transform;

                    // Store the return value for these characters.
                    CharacterData oldCharacterData;
                    // The Character component may sit on a child of the given object, which is why
                    // a child search is used.
                    oldCharacterData.m_character = characters[slot].GetComponentInChildren<Character>();
                    oldCharacterData.m_type = charTypes[slot];

                    m_characters[slot] = oldCharacterData;

                    // Initialises character's once at the beginning of the run
                    m_characters[slot].m_character.SetCharType( charTypes[slot] );
                }
            }

            // Central character always receives input by default.
            m_characters[(int)TrackPiece.Lane.Middle].m_character.EnableInput = true;

            // Attaches the camera dummy to the middle runner's origin before the camera switches
            // to its Following state.
            m_cameraDummy.parent = CurrentCharacter.transform;
            m_cameraDummy.localPosition = Vector3.zero;

            CameraStateMachine.Instance.SetState( CameraStates.Following );
            
            m_cameraDummy.parent = CurrentCharacter.transform;
            m_cameraDummy.localPosition = Vector3.zero;
        }
            
        public void FreezeGame()
        {
            // Only clears the flag. After a slot is picked, PerformTeamSwap waits on this flag and
            // then calls TimeScaler.FreezeGame itself.
            m_waitingForFreeze = false;
        }

        public void FinishedTransitionAnim()
        {
            // This is used as a notification that the in-run animation has finished: the swap is
            // over and the runners take input again.
            HLEventDispatch.GenerateEvent( "FinishTeamSwap" );
        }

        public void retrieveCameraDummy()
        {
           // Detaches the camera dummy from the runner and parks it under the team object.
           m_cameraDummy.parent = this.transform;
        }
        
        /// <summary>
        /// Returns the slot index of the given Character as a lane, or Lane.Any when no slot holds
        /// it.
        /// </summary>
        public TrackPiece.Lane getStartLane( Character character )
        {
            for ( int i = 0; i < m_characters.Length; ++i ) 
            {
                if ( m_characters[i].m_character == character )
                {
                    return (TrackPiece.Lane)i;
                }
            }
            
            return TrackPiece.Lane.Any;
        }

        /// <summary>
        /// Searches by type. If two slots share a type, the lowest slot wins. After
        /// ResetCurrentCharacters, a search for None matches slot 0.
        /// </summary>
        public TrackPiece.Lane getStartLane( CharacterDefines.Type characterType )
        {
            for ( int i = 0; i < m_characters.Length; ++i ) 
            {
                if ( m_characters[i].m_type == characterType )
                {
                    return (TrackPiece.Lane)i;
                }
            }
            
            return TrackPiece.Lane.Any;
        }
        
        #region ======================== State Changes ========================

        /// <summary>
        /// Waits waitTime in game seconds and sends any side runners away through their swap
        /// controllers. It then hands input and the camera dummy back to the middle runner.
        /// </summary>
        private IEnumerator PerformTeamMateLeaving( float waitTime )
        {
            yield return new WaitForSeconds( waitTime );
            
            if ( m_characters[ (int)TrackPiece.Lane.Left ].m_character ) m_characters[ (int)TrackPiece.Lane.Left ].m_character.SwapController.StartLeaving();
            if ( m_characters[ (int)TrackPiece.Lane.Right ].m_character ) m_characters[ (int)TrackPiece.Lane.Right ].m_character.SwapController.StartLeaving();

            // Central character always receives input by default.
            m_characters[(int)TrackPiece.Lane.Middle].m_character.EnableInput = true;
            
           m_cameraDummy.parent = CurrentCharacter.transform;
            m_cameraDummy.localPosition = Vector3.zero;
        }
        
        public void StartTeamSwap()
        {
            // Starting this during a running swap does nothing, because PerformTeamSwap only
            // proceeds from SwapState.None.
            StartCoroutine( PerformTeamSwap() );
        }

        public void ResetCurrentCharacters()
        {
            for ( int i = 0; i < m_characters.Length; ++i )
            {
                // Only the types are cleared; the Character references stay in their slots.
                m_characters[i].m_type = CharacterDefines.Type.None;
            }
        }
        
        IEnumerator PerformTeamSwap()
        {
            //FFSM State.StartingSelection
            // 1. Pickup Collected (started in the Poster)
            // 2. Hide In-Run UI and disable player input
            // 3. Wait for charater to stop changng lanes
            if( m_swapState == SwapState.None )
            {
                m_swapState = SwapState.Starting;

                // Hide in-run UI and disable player input.
                OverlaySystem.Instance.HidePage(OverlayPageIdentifier.ingameHUD);
                
                // Input is disabled before the loop below, which polls every frame until the
                // runner's current lane change finishes.
                CurrentCharacter.EnableInput = false;
                
                while( CurrentCharacter.MainTrackMovementController.TrackRunner.ChangingLanes )
                    yield return null;
                
                CurrentCharacter.AnimationController.Reset();

                // 4.1 Characters physically get sorted into their lanes
                
                for ( int i = 0; i < m_characters.Length; ++i )
                {
                    // Each present runner is given the lane its slot index maps to, so the lineup
                    // follows slot order.
                    if ( m_characters[ i ].m_character != null )
                        m_characters[ i ].m_character.StartTeamSwap( (TrackPiece.Lane)i );
                }
            
                // 4.2 The Spotlight Slams
                yield return new WaitForSeconds( 2f );


                // FFSM State.Idle
                // 5. Waiting for player to chose a character
                m_selectedIndex = UnselectedIndex;  // Always make sure the current selection is not valid until we start loading.

                m_swapState = SwapState.Selecting;      // NOTE: Make this earlier if the begin team swap animation should play at all times.
                
                OverlaySystem.Instance.ShowPage(OverlayPageIdentifier.ingame_switch);

                yield return new WaitForSeconds (0.1f);
              
                // Turn off rust and trackers.
                for ( int i = 0; i < m_characters.Length; ++i )
                {
                    if ( m_characters[ i ].m_character != null )
                    {
                        // Kill the rust.
                        if ( m_characters[ i ].m_character.MainTrackMovementController != null )
                        {
                            // Pausing the trackers halts track movement while the player chooses.
                            // They are unpaused after a pick in the Ending phase.
                            m_characters[ i ].m_character.MainTrackMovementController.TrackerPaused = true;
                        }
                        // Every component on the runner's object and its children that defines
                        // Deactivate gets the message. DontRequireReceiver means none has to.
                        m_characters[i].m_character.BroadcastMessage( "Deactivate", SendMessageOptions.DontRequireReceiver );
                    }
                }
                
                //Disable Camera Finish-Line zoom
                CameraController.Instance.CameraEnabled = false;
                
                // Set before the selection loop. A FreezeGame call at any point after this, even
                // before a slot is picked, lets the second wait loop pass at once.
                m_waitingForFreeze = true;
                // Exits only once SwitchCharacter stores a slot during Selecting.
                while ( m_selectedIndex == UnselectedIndex )
                {
                    yield return null;
                }
                
                //wait for animation to  finish
                while( m_waitingForFreeze )
                {
                    yield return null;
                }
                
               // Freeze the game.
                TimeScaler.FreezeGame();

                MonoSingleton<CharacterLoader>.Instance.UpdateCharacters();
                if ( m_selectedIndex != UnselectedIndex )
                {
                    // Fires ChangeZone, then holds the frozen frame for at least
                    // m_freezeFrameMinimumDuration. That hold is measured in real seconds, because
                    // WaitForSeconds follows scaled time.
                    HLEventDispatch.GenerateEvent( "ChangeZone" );
                    yield return StartCoroutine( Utilities.WaitForRealSeconds( m_freezeFrameMinimumDuration ) );
                    
                    // Block starting until we've finished loading the segments.
                    while ( TracksManager.Instance.IsLoading )
                    {
                        yield return null;
                    }
                    
                    // Restore it.
                    TimeScaler.UnfreezeGame();

                    // With the debug auto-run flag on, the player's pick is replaced by a random
                    // slot from 0 to 2. It is redrawn until that slot holds a type other than
                    // None.
                    if ( TracksManager.Instance.m_debugAutoRunResetDiffAndAutoSelectChar )
                    {
                        m_selectedIndex = UnityEngine.Random.Range( 0, 3 );
                        while ( MonoSingleton<Team>.Instance.GetCharacterType( m_selectedIndex ) == CharacterDefines.Type.None )
                        {
                            m_selectedIndex = UnityEngine.Random.Range( 0, 3 );
                        }
                    }

                    
                    // 8. Animate all other characters into their lanes.

                    bool useKnucklesTutorial = ( m_characters[ m_selectedIndex ].m_type == CharacterDefines.Type.Knuckles && MonoSingleton<FTUEManager>.Instance.ShowKnucklesTutorial );
                    // The Knuckles or Shadow tutorial is requested only when the chosen slot holds
                    // that character and the FTUE manager still reports it should be shown.
                    bool useShadowTutorial = ( m_characters[ m_selectedIndex ].m_type == CharacterDefines.Type.Shadow && MonoSingleton<FTUEManager>.Instance.ShowShadowTutorial );
                    // CurrentCharacter is still the old middle runner here, because the slot swap
                    // happens further down. The tunnel exit is generated from that runner's
                    // current segment.
                    TracksManager.Instance.GenerateTunnelExit( CurrentCharacter.TrackRunner.GetCurrentSegment(), useKnucklesTutorial, useShadowTutorial );
                    
                    //Re-enable camera zoom to finish-line
                    CameraController.Instance.CameraEnabled = true;
                    
                    m_swapState = SwapState.Ending;
                    
                    yield return null;
                    
                    // Animate all other characters into position if requested.
                    if ( MonoSingleton<Team>.Instance.GetCharacterType( 0 ) != CharacterDefines.Type.None )
                    {
                        m_characters[ 0 ].m_character.SetActive( m_selectedIndex == 0 );
                    }
                    // Uses the pre-swap indices, and only the chosen slot's runner stays active.
                    // The middle runner is always set; the side runners are set only when their
                    // slot holds a type.
                    m_characters[ (int)TrackPiece.Lane.Middle ].m_character.SetActive( m_selectedIndex == (int)TrackPiece.Lane.Middle );
                    if ( MonoSingleton<Team>.Instance.GetCharacterType( 2 ) != CharacterDefines.Type.None )
                    {
                        m_characters[ 2 ].m_character.SetActive( m_selectedIndex == 2 );
                    }
                    
                    // Always bring the selected lane up to the center lane to workaround issue with lane change position of tunnel entry. 
                    if ( m_selectedIndex == (int)TrackPiece.Lane.Left )
                    {
                        // Example: picking Left (0) exchanges slots 0 and 1. The chosen runner now
                        // sits in Middle and CurrentCharacter returns it, while the old middle
                        // runner moves to slot 0. Picking Middle changes nothing.
                        SwapCharacterSlots( TrackPiece.Lane.Left, TrackPiece.Lane.Middle );
                    }
                    else if ( m_selectedIndex == (int)TrackPiece.Lane.Right )
                    {
                        SwapCharacterSlots( TrackPiece.Lane.Right, TrackPiece.Lane.Middle );
                    }
                    
                    // Carry on running.
                    for ( int i = 0; i < m_characters.Length; ++i )
                    {
                        if ( m_characters[ i ].m_character != null )
                        {
                            m_characters[i].m_character.MainTrackMovementController.TrackerPaused = false;
                        }
                    }
                    // Notifies subscribers once the runners' trackers have resumed.
                    m_transitionOnAnimationFinished();

                }
                yield return null;
                HLEventDispatch.GenerateEvent( "TeamSwapCharacterSelected" );
                // this will enable IngameHUDCharacterSwitcher's Update method a second, earlier then Team's FinishingSelection phase
                // Will allow button starting interaction Animation a little (bit) earler
                
                yield return new WaitForSeconds( 1f );
                
                // Going back to None, one second after the selection event, is what allows a new
                // swap to start.
                m_swapState = SwapState.None;
                
                HLEventDispatch.GenerateEvent( "EndTeamSwap" );
                // this will eanble IngameHUD's OnBecameVisisble methos to set Visible Pages back to a previous state
            }
        }
        
        void SwapCharacterSlots( TrackPiece.Lane first, TrackPiece.Lane second )
        {
            // Exchanges the whole entry, type and character together, so GetCharacterType and
            // CurrentCharacter stay consistent.
            CharacterData temp = m_characters[(int)first];
            
            // Do the swap.
            m_characters[(int)first] = m_characters[(int)second];
            m_characters[(int)second] = temp;
        }
        
        public static void SwitchCharacter( TrackPiece.Lane lane )
        {
            SwitchCharacter( (int)lane );
        }
        
        public static void SwitchCharacter( int lane )
        {
            // Ignored outside the Selecting phase. The lane is stored without a range check and
            // ends the selection wait in PerformTeamSwap.
            if ( MonoSingleton<Team>.Instance.m_swapState == SwapState.Selecting )
            {
                MonoSingleton<Team>.Instance.m_selectedIndex = lane;
            }
        }
        
        #endregion
        
        #region ======================== Unity Messages ========================

        private void Start()
        {
            // Registers for the "StartTeamSwap" event, which matches the handler below that starts
            // the swap.
            HLEventDispatch.RegisterInterest( "StartTeamSwap", this );
        }
        
        void Update()
        {
        }
        
        void Event_StartTeamSwap()
        {
            StartTeamSwap();
        }
        
        #endregion

        #region Revive

        /// <summary>
        /// For an advert revive, all three must hold: an incentivised ad can be bought, this run
        /// used fewer free video revives than MaxNumAdRevives, and this run used no paid revive.
        /// Otherwise, paid revives this run must be below MaxNumRevives(false). Example: with
        /// MaxNumAdRevives at 1 and one video revive already used, the advert check returns false.
        /// </summary>
        public bool CanRevive( bool advert )
        {
            if ( advert )
            {
                if ( MonoSingleton<Vendor>.Instance.CanPurchaseWithIncentivisedAd() )
                {
                    return PlayerStats.Instance.GetStat( PlayerStats.Stat.FreeVideoRevive_Run ) < CurrentCharacter.MaxNumAdRevives &&
                           !( PlayerStats.Instance.GetStat( PlayerStats.Stat.PaidRevive_Run ) > 0 );
                }
            }
            else
            {
                return PlayerStats.Instance.GetStat( PlayerStats.Stat.PaidRevive_Run ) < CurrentCharacter.MaxNumRevives( advert );
            }
            return false;
        }

        /// <summary>
        /// True while the VIP free revives used this run are fewer than the current VIP allowance.
        /// </summary>
        public bool CanVipRevive()
        {
            return PlayerStats.Instance.GetStat( PlayerStats.Stat.FreeVIPRevive_Run ) < VipManager.Instance.CurrentVipFreeRevives;
        }

        /// <summary>
        /// Ends the unpause countdown, resurrects without a dialog and records a paid revive. The
        /// spend is added to the Red Star Ring stat only when the cost type is RedStarRings.
        /// </summary>
        public void CompletePaidRevive( VendorProduct.ProductCost.Type type, int cost )
        {
            PauseSystem.Instance.ForceUnpauseCountdown();
            CurrentCharacter.MainTrackMovementController.ResurrectNoDialog();
            PlayerStats.Instance.OnUsedRevive();
            PlayerStats.Instance.IncreaseStatBy( PlayerStats.GenericStat.PaidRevive, 1 );
            if ( type == VendorProduct.ProductCost.Type.RedStarRings )
            {
                PlayerStats.Instance.IncreaseStatBy( PlayerStats.GenericStat.RSRSpentReviving, cost );
            }
            SonicDash.Analytics.Telemetry.A24_RunRevive( "Paid", "Red Star Rings", cost );
        }

        /// <summary>
        /// An advert revive is handled first. Otherwise any remaining VIP allowance is spent before
        /// the paid path, and a null cost type becomes the enum's default value.
        /// </summary>
        public void Revive( bool advert, VendorProduct.ProductCost.Type? type, int cost )
        {
            if (advert)
            {
                // Free revive
                PauseSystem.Instance.ForceUnpauseCountdown();
                CurrentCharacter.MainTrackMovementController.Resurrect();
                PlayerStats.Instance.IncreaseStatBy( PlayerStats.GenericStat.FreeVideoRevive, 1 );
                PlayerStats.Instance.OnUsedRevive();
                SonicDash.Analytics.Telemetry.A24_RunRevive( "Free", "Incentivised Video", 0 );
            }
            else if ( CanVipRevive() )
            {
                PlayerStats.Instance.IncreaseStatBy( PlayerStats.GenericStat.FreeVIPRevive, 1 );
                FreeRevive( "VIP Mode" );
            }
            else
            {
                CompletePaidRevive( type.GetValueOrDefault(), cost );
            }
        }
        
        /// <summary>
        /// Increases no stat beyond OnUsedRevive, so callers such as the VIP branch add their own
        /// counter before calling it.
        /// </summary>
        public void FreeRevive( string reason )
        {
            PauseSystem.Instance.ForceUnpauseCountdown();
            CurrentCharacter.MainTrackMovementController.ResurrectNoDialog();
            PlayerStats.Instance.OnUsedRevive();
            SonicDash.Analytics.Telemetry.A24_RunRevive( "Free", reason, 0 );
        }
        #endregion
    }
}
