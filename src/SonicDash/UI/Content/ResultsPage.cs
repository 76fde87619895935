/*
 * Drives the end-of-run results screen. Its properties read live values from the scoring, player
 * state, player stats and sprite inventory singletons for UI bindings, and return zero, null,
 * black or fixed text when a source is missing. Show records the equipped multiplier sprites and
 * then fires either the event-run or the free-run score event. ResetCounters and StartCounters run
 * the score counter animations, and m_refreshScores decides whether they replay or jump to their
 * end values. GotoNextScreen picks the following page and, on the way to the landing page, may
 * show an interstitial ad and rate-us prompts.
 */
using System;
using SonicDash.Sprites;
using SonicDash.UI.Converters;
using UnityEngine;
using UnityEngine.Events;
using SonicDash.SpriteBehaviour;
using SonicDash.Missions;
using Lorsalio.Localisation;
using SonicDash.Events;
using SonicDash.Gameplay;
using SonicDash.Inventory;
using SonicDash.Player;
using Sprite = UnityEngine.Sprite;

namespace SonicDash.UI.Content
{
    public class ResultsPage : MenuPage
    {
        [SerializeField] private UnityEvent m_onFreeRunScores = new UnityEvent();
        [SerializeField] private UnityEvent m_onEventScores = new UnityEvent();
        [SerializeField] private UnityEvent m_onResetCounters = new UnityEvent();
        [SerializeField] private UnityEvent m_onStartCounters = new UnityEvent();
        [SerializeField] private UnityEvent m_onNextClicked = new UnityEvent();
        /// <summary>
        /// Ads can start once the profile's total run count reaches this value; see
        /// TryToTriggerInterstitalAd.
        /// </summary>
        [SerializeField] private int m_runNumberBeforeFirstAd = 1;
        [SerializeField] private int m_visitsBetweenAds;

        /// <summary>
        /// Starts at int.MaxValue so that the first visit passing the run-count check shows an ad,
        /// whatever m_visitsBetweenAds is.
        /// </summary>
        private int m_currentVisitsWithoutAds = int.MaxValue;
        /// <summary>
        /// True when the counters should animate from their reset values. StartCounters clears it,
        /// and Hide sets it again when leaving for a page other than results.
        /// </summary>
        private bool m_refreshScores = true;

        private SpriteInstance m_multiplierSprite, m_ringsSprite;

        #region public functions

        public int ScoreValue { 
            get { return MonoSingleton<Scoring>.Instance != null ? MonoSingleton<Scoring>.Instance.GetTotalScore() : 0; }
            set {} 
        }
        public int ScoreValueFromDistance
        {
            get { return MonoSingleton<Scoring>.Instance != null ? MonoSingleton<Scoring>.Instance.GetTotalScoreFromCriteria(Scoring.ScoreCriteria.DistanceCovered) : 0; }
            set { }
        }
        public int ScoreValueFromEnemies
        {
            get { return MonoSingleton<Scoring>.Instance != null ? MonoSingleton<Scoring>.Instance.GetTotalScoreFromCriteria(Scoring.ScoreCriteria.EnemiesDestroyed) : 0; }
            set { }
        }
        public int ScoreValueFromCombo
        {
            get { return MonoSingleton<Scoring>.Instance != null ? MonoSingleton<Scoring>.Instance.GetTotalScoreFromCriteria(Scoring.ScoreCriteria.Combo) : 0; }
            set { }
        }
        public float GlobalMultiplier
        {
            get { return PlayerState.Instance != null ? PlayerState.Instance.GlobalMultiplier : 0f; }
            set { }
        }
        public string GlobalMultiplierAsPercentageString
        {
            get { return PlayerState.Instance != null ? MonoSingleton<XPProgressManager>.Instance.GlobalMultiplierAsPercentageString() : "0"; }
            set { }
        }
        public int PlayerLevel
        {
            // Adds one to the stored XP level, so a stored level of 0 displays as 1;
            // PlayerLevelAsString formats this number into the localised label.
            get { return PlayerState.Instance != null ? PlayerState.Instance.GetXPLevel + 1 : 0; }
            set { }
        }
        public string PlayerLevelAsString
        {
            get { return PlayerState.Instance != null ? string.Format(HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_LEVEL_MULTIPLIER), PlayerLevel) : "Level {0} Multiplier"; }
            set { }
        }
        public int PreviousBestScore
        {
            get { return MonoSingleton<Scoring>.Instance != null ? MonoSingleton<Scoring>.Instance.PreviousBestScore : 0; }
            set { }
        }
        public int RingsValue
        {
            get { return PlayerState.Instance != null ? PlayerState.Instance.Rings : 0; }
            set { }
        }
        public int RingsBankedValue
        {
            get { return MonoSingleton<PlayerStats>.Instance != null ? (int)MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.RingsBanked_Run) : 0; }
            set { }
        }
        public int PreviousRingsValue {
            get{
                if(MonoSingleton<PlayerStats>.Instance != null && PlayerState.Instance != null){
                    // Gives the rings held before this run's banking: with 500 rings now and 120
                    // banked this run, the value is 380.
                    return PlayerState.Instance.Rings - (int)MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.RingsBanked_Run);
                }else{
                    return 0;
                }
            }
            private set{}
        }
        public int RSRThisRun
        {
            get { return MonoSingleton<PlayerStats>.Instance != null ? (int)MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.RSRCollected_Run) : 0; }
            set { }
        }
        public bool IsMultiplierSpriteUsed
        {
            get { return m_multiplierSprite != null; }
            set { }
        }
        public Sprite SpriteMultiplierImage
        {
            get { return m_multiplierSprite != null ? m_multiplierSprite.DisplayImage : null; }
            set { }
        }
        public Color SpriteMultiplierColor
        {
            get { return m_multiplierSprite != null ? m_multiplierSprite.Parent.PrimaryColour : Color.black; }
            set { }
        }
        public float SpriteMultiplierValue
        {
            // The cast relies on GetSpritesInfo storing a sprite here only when it carries a
            // GlobalMultiplierBehaviour.
            get { return m_multiplierSprite != null ? ((GlobalMultiplierBehaviour)m_multiplierSprite.Behaviour).GetExtraMultiplier(m_multiplierSprite,false) : 0f; }
            set { }
        }
        public string SpriteMultiplierValueAsPercentageString
        {
            // A value of 0.25 gives "+25%".
            get { return string.Format("+{0}%", SpriteMultiplierValue * 100f); }
            set { }
        }
        public bool IsRingsSpriteUsed
        {
            get { return m_ringsSprite != null; }
            set { }
        }
        public Sprite SpriteRingsImage
        {
            get { return m_ringsSprite != null ? m_ringsSprite.DisplayImage : null; }
            set { }
        }
        public Color SpriteRingsColor
        {
            get { return m_ringsSprite != null ? m_ringsSprite.Parent.PrimaryColour : Color.black; }
            set { }
        }
        public float SpriteRingsValue
        {
            get { return m_ringsSprite != null ? ((RingMultiplierBehaviour)m_ringsSprite.Behaviour).GetMultiplier(m_ringsSprite, false) : 0f; }
            set { }
        }
        public string SpriteRingsValueAsPercentageString
        {
            get { return string.Format("+{0}%", SpriteRingsValue * 100f); }
            set { }
        }
        public int BestScoreDisplay
        {
            // Lets the best-score label climb with the animated score once the counter passes the
            // previous best: with a previous best of 9000 and the counter at 9500, it shows 9500.
            get { return Math.Max(PreviousBestScore, ScoreCounterValue); }
            private set { }
        }
        /// <summary>
        /// Set from outside while the score counter animates; BestScoreDisplay reads it.
        /// </summary>
        public int ScoreCounterValue { get; set; }

        public override void Show(object parameters)
        {
            // Sprite info is refreshed first, so the sprite properties already reflect the
            // currently equipped sprites when the page is shown.
            GetSpritesInfo();
            base.Show(parameters);

            // A non-null EventRunEnded marks an event run; GotoNextScreen uses the same test to
            // choose the next page.
            if(MonoSingleton<EventsController>.Instance.EventRunEnded != null)
            {
                m_onEventScores.Invoke();
            }else{
                m_onFreeRunScores.Invoke();
            }
        }

        public override void Hide()
        {
            base.Hide();

            // Only leaving for a page other than results re-arms the counters. If the next page is
            // results again, m_refreshScores stays false and StartCounters skips straight to the
            // final values.
            if(MenuSystem.Instance.NextPageID != (int)MenuPageIdentifier.results)
            {
                m_refreshScores = true;
            }
        }

        public void ResetCounters()
        {
            if (m_refreshScores)
            {
                m_onResetCounters.Invoke();
            }
        }

        public void StartCounters()
        {
            // If the counters have already run for this visit, they are forced to their end values
            // instead of replaying.
            if(!m_refreshScores)
            {
                SkipCounters();

            }

            m_onStartCounters.Invoke();
            // Cleared after starting, so a later ResetCounters does nothing until Hide sets the
            // flag again.
            m_refreshScores = false;
        }

        public void SkipCounters()
        {
            // Collects every active IntCounter under this page, the same set the counter events
            // animate.
            IntCounter[] counters = GetComponentsInChildren<IntCounter>();
            for(int i = 0; i < counters.Length; i++)
            {
                counters[i].SkipCounter();
            }
        }

        public void GotoNextScreen()
        {
            bool isEventRun = MonoSingleton<EventsController>.Instance.EventRunEnded != null;
            //Revert back to character line-up in Event.
            if (isEventRun)
            {
                MonoSingleton<CharacterLoader>.Instance.SetRegularCharacterLineUp();
            }

            // Event runs return to the event info page only if the run was not quit and the server
            // is online; otherwise they take the free-run path below.
            if (isEventRun && !MonoSingleton<GameFlow>.Instance.HasQuitFromRun && ServerDispatch.IsServerOnline())
            {
                MenuSystem.Instance.MoveToPage(MenuPageIdentifier.Events_Info);
            }
            else
            {
                bool hasMissionLevelUpPanel = false;
                if (MonoSingleton<MissionManager>.Instance.IsActive())
                {
                    // PrepareForResults reports whether a mission level-up panel is needed, and
                    // that panel then replaces the landing page.
                    hasMissionLevelUpPanel = MonoSingleton<MissionManager>.Instance.PrepareForResults();
                }

                if (hasMissionLevelUpPanel)
                {
                    MenuSystem.Instance.MoveToPage(MenuPageIdentifier.mission_prize);
                }
                else
                {
                    // When moving to the landing page check if an ad should be triggered
                    TryToTriggerInterstitalAd();

                    MenuSystem.Instance.MoveToPage(MenuPageIdentifier.landing);

                    // The high-score prompt is tried before the general after-results prompt, so
                    // both calls are made when the score is a new best.
                    if (MonoSingleton<Scoring>.Instance.CurrentScoreIsBestScore())
                    {
                        MonoSingleton<RateUs>.Instance.TryShowRateUsDialog(RateUs.WhenToAsk.AfterHighscore);
                    }

                    MonoSingleton<RateUs>.Instance.TryShowRateUsDialog(RateUs.WhenToAsk.AfterResults);
                }
            }

            m_onNextClicked.Invoke();
        }

        /// <summary>
        /// Example with m_visitsBetweenAds of 2: the first eligible visit shows an ad and resets
        /// the count to 0, the next two visits raise it to 1 and 2, and the fourth visit shows the
        /// next ad. Visits before m_runNumberBeforeFirstAd runs, or in a session with a real-money
        /// purchase, neither show ads nor change the count.
        /// </summary>
        public void TryToTriggerInterstitalAd()
        {
            // No ads if the player has made a purchase
            if (MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.RealMoneyPurchases_Session) > 0)
                return;

            int numberOfRuns = (int)MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.NumberOfRuns_TotalProfile);

            if (numberOfRuns >= m_runNumberBeforeFirstAd)
            {
                if (m_currentVisitsWithoutAds >= m_visitsBetweenAds)
                {
                    Lorsalio.Ads.ShowInterstitial();
                    m_currentVisitsWithoutAds = 0;
                }
                else
                {
                    m_currentVisitsWithoutAds++;
                }
            }
        }

        public void ShowFriendsLeaderboard()
        {
            MenuSystem.Instance.MoveToPage(MenuPageIdentifier.leaderboards, null);
        }

        #endregion

        #region utility functions

        /// <summary>
        /// Both fields are cleared first so a sprite unequipped since the last visit does not
        /// linger. Each field is set only when an equipped sprite has the matching behaviour, and
        /// the out parameter supplies that sprite instance.
        /// </summary>
        private void GetSpritesInfo()
        {
            m_multiplierSprite = null;
            m_ringsSprite = null;

            SpriteInstance spriteInstance;
            GlobalMultiplierBehaviour global = MonoSingleton<SpriteInventory>.Instance.GetEquippedBehaviour<GlobalMultiplierBehaviour>(out spriteInstance);
            if (global != null)
            {
                m_multiplierSprite = spriteInstance;
            }

            RingMultiplierBehaviour ring = MonoSingleton<SpriteInventory>.Instance.GetEquippedBehaviour<RingMultiplierBehaviour>(out spriteInstance);
            if (ring != null)
            {
                m_ringsSprite = spriteInstance;
            }
        }

        #endregion
    }
}
