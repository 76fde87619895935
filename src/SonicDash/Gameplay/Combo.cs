using System;
using SonicDash.Inventory;
using SonicDash.Player;
using SonicDash.Sprites;
using SonicDash.SpriteBehaviour;
using SonicDash.Utils;
using UnityEngine;

namespace SonicDash.Gameplay
{
    /// <summary>
    /// Contains the logic that controls the combo.
    /// </summary>
    public class Combo : MonoSingleton<Combo>
    {
        #region Events

        /// <summary>
        /// the event that is fired when the combo starts (Scoring.ScoreCriteria, The score that the first combo awarded)
        /// </summary>
        public event Action<Scoring.ScoreCriteria, int> OnComboStart = (a, b) => {};

        /// <summary>
        /// the event that is fired when the combo increases (Scoring.ScoreCriteria, The score that the combo awarded)
        /// </summary>
        public event Action<Scoring.ScoreCriteria, int> OnComboIncrease = (a, b) => {};

        /// <summary>
        /// The event that is fired when the combo level increases (the new level)
        /// </summary>
        public event Action<int> OnComboLevelIncrease = a => {};

        /// <summary>
        /// The event that is fired at the end of a combo (either getting caught or reaching the end of the run).
        /// </summary>
        public event Action OnComboEnd = () => {};

        private static Action<Scoring.ScoreCriteria, int> OnComboStartDISPATCH;
        private static Action<Scoring.ScoreCriteria, int> OnComboIncreaseDISPATCH;
        private static Action<int> OnComboLevelIncreaseDISPATCH;
        private static Action OnComboEndDISPATCH;

        #endregion // Events

        #region Fields

        [SerializeField]
        private float m_comboLostBaseTime = 1.0f;  // The time until the combo is lost by default.

        [SerializeField]
        private int m_baseComboScore = 20;       // The Base Score that the combo starts with.

        [SerializeField]
        private int m_additionalComboScore = 5;  // The additional Score that the combo adds on.

        [SerializeField]
        private int m_numCombosPerLevel = 5;     // The number of combos it takes to upgrade to the next level.

        [SerializeField]
        private bool[] m_isComboCriteria = new bool[EnumUtilities.GetCount<Scoring.ScoreCriteria>()];   // For precalculation purposes we store a bool for whether the criteria is a combo critera or not

        #endregion // Fields

        #region Private Fields

        private int m_totalComboCount;
        private int m_currentLevelComboCount;
        private int m_currentLevel;
        private float m_currentComboTime;
        private float m_maxComboTime;
        private int m_maxComboAmountThisRun;
        bool m_timerIsPaused;

        #endregion // Private Fields

        #region Properties

        /// <summary>
        /// Gets the combo timer.
        /// </summary>
        public float ComboTimer
        {
            get
            {
                return m_currentComboTime;
            }
        }

        /// <summary>
        /// Gets the combo timer.
        /// </summary>
        public float MaxComboTimer
        {
            get
            {
                return m_maxComboTime;
            }
        }

        /// <summary>
        /// Gets the combo count
        /// </summary>
        public int ComboCount
        {
            get
            {
                return m_totalComboCount;
            }
        }

        /// <summary>
        /// Gets the combo level
        /// </summary>
        public int ComboLevel
        {
            get
            {
                return m_currentLevel;
            }
        }

        public int MaxComboAmountThisRun
        {
            get
            {
                return m_maxComboAmountThisRun;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Breaks the combo.
        /// </summary>
        public void BreakCombo()
        {
            // fire the event
            OnComboEnd();

            // reset it
            m_totalComboCount = 0;
            m_currentLevelComboCount = 0;
            m_currentLevel = 0;
            m_currentComboTime = 0.0f;
            m_maxComboTime = 0.0f;
            enabled = false; // ensure this object is disabled, so that the update is no longer running.
        }

        public void ScoreAddedHandler(Scoring.ScoreCriteria criteria, float quantity, int scoreDelta)
        {
            // The Combo criterion is excluded because adding combo score reports it again through
            // this same handler, which would otherwise loop.
            if (criteria != Scoring.ScoreCriteria.Combo && m_isComboCriteria[(int)criteria]) // Handle a score that is a combo criteria.
            {
                // calculate the score to add for this combo.
                float comboScore = m_baseComboScore + (m_currentLevel * m_additionalComboScore);

                // update the time, first by adding extra from behaviours.
				float bonusComboTime = 0f;

				SpriteInstance spriteInstance;
				ComboWindowBehaviour comboBehaviour = MonoSingleton<SpriteInventory>.Instance.GetEquippedBehaviour<ComboWindowBehaviour>(out spriteInstance);

				if(comboBehaviour != null)
				{
					bonusComboTime += comboBehaviour.GetExtraDuration(spriteInstance);
				}

				// Every combo hit resets the timer to its full value rather than adding to what is
				// left.
				m_currentComboTime = m_comboLostBaseTime + bonusComboTime;
                m_maxComboTime = m_currentComboTime;

                // add the score
                comboScore = Scoring.Instance.AddSpecificScoreBeforeMultipliers(Scoring.ScoreCriteria.Combo, 1, comboScore);

                // fire the events
                if (m_totalComboCount == 0)
                {
                    enabled = true;
                    OnComboStart(criteria, (int)comboScore);
                }
                else
                {
                    OnComboIncrease(criteria, (int)comboScore);
                }

                m_totalComboCount++;
                m_currentLevelComboCount++;

                // set that stat.
				PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.ComboAccumulation, 1);

                if (m_totalComboCount > m_maxComboAmountThisRun)
                {
                    m_maxComboAmountThisRun = m_totalComboCount;
                }

                // The level rises after every 5 hits: the 5th hit is scored at level 0, the 6th at
                // level 1.
                if (m_currentLevelComboCount >= m_numCombosPerLevel) // combo level upgraded
                {
                    m_currentLevel++;
                    OnComboLevelIncrease(m_currentLevel);
                    m_currentLevelComboCount = 0;
                }
            }
        }

        protected override void Awake()
        {
            base.Awake();
            enabled = false;
			m_timerIsPaused = false;
            // Subscribes to scoring in a coroutine because the Scoring instance may not exist yet
            // during Awake.
            StartCoroutine(DoAwake());

            HLEventDispatch.RegisterInterest("ResetRunning", this);
        	HLEventDispatch.RegisterInterest("StartBankRings", this);
			HLEventDispatch.RegisterInterest("EndTeamSwap", this);
        }
        #endregion

        private void Update()
        {
			if(m_timerIsPaused == false)
			{
				m_currentComboTime -= Time.deltaTime;
				// The timer goes below zero while no combo is running, but nothing breaks then
				// because the count is zero.
				if (m_currentComboTime <= 0.0f && m_totalComboCount > 0)
				{
					BreakCombo();
				}
			}
        }

        private void OnDestroy()
        {
            Scoring.Instance.OnScoreAdded -= ScoreAddedHandler;
        	HLEventDispatch.UnregisterAllInterests(this);
        }

        #region Private methods

        private System.Collections.IEnumerator DoAwake()
        {
            // register for when scores are awarded
            yield return StartCoroutine(Scoring.WaitOnInstance());
            Scoring.Instance.OnScoreAdded += ScoreAddedHandler;
        }

        private void Event_ResetRunning()
        {
            // A reset clears the best combo for the run, sends the end event and clears the
            // current counters.
            m_maxComboAmountThisRun = 0;
            BreakCombo();
        }

		private void Event_StartBankRings()
		{
			m_timerIsPaused = true;
		}

		private void Event_EndTeamSwap()
		{
			// Team swaps add to combo, meaning that the last ring can still add to combo. This is why there 
			// is a time delay.
			StartCoroutine(ResumeTimerAfterPause(3.0f));
		}

		private System.Collections.IEnumerator ResumeTimerAfterPause(float seconds)
		{
			yield return new WaitForSeconds(seconds);
			m_timerIsPaused = false;
		}

        #endregion
    }
}
