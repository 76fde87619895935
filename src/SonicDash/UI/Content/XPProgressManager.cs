/*
 * Animates a displayed XP amount from the player's ProgressLadderAnimatedXPAmount toward their
 * saved XP, stopping at each level threshold. It reports the bar fraction, a level-up-pending flag
 * and multiplier percentages to the UI. It starts paused in OnEnable and only animates once the
 * PlayerStateLoadComplete event has seeded the amount; OnPauseXP requests nest through a counter,
 * and OnPauseCounterReset clears them. Before loading completes it caps saved XP at the ladder
 * maximum, and when a page closes while the animation trails by a level it moves to the progress
 * ladder if that is the next page.
 */
using System;
using UnityEngine;
using SonicDash.Progress;

namespace SonicDash.UI.Content
{
    public class XPProgressManager : MonoSingleton<XPProgressManager>
    {
        /// <summary>
        /// The speed restored each time the animation reaches a target; m_currentProgressSpeed
        /// starts at 1, so the first run begins from that speed instead.
        /// </summary>
        public float m_initialProgressSpeed = 50.0f;
        public float m_progressAcceleration = 50.0f;
        float m_currentExperience;
        float m_currentProgressSpeed = 1.0f;

        bool m_bPaused;
        int m_pauseRequestCounter;

        public bool LevelUpPending { get; set; }

        /// <summary>
        /// Fraction of the way from the previous level's threshold to the current one. Suppose
        /// GetLevelForXp(150) is 1, GetXpForLevel(0) is 100 and GetXpForLevel(1) is 200: (150 −
        /// 100) / (200 − 100) = 0.5. At level 0 the lower bound is 0, and a pending level up pins
        /// the bar at full.
        /// </summary>
        public float ProgressBarValue()
        {
            if (this.LevelUpPending)
            {
                return 1.0f;
            }

            int triggerStringLevel = MonoSingleton<SonicDash.Progress.ProgressLadderManager>.Instance.GetLevelForXp((int)m_currentExperience);

            int previousTriggerLevelXP = 0;
            if (triggerStringLevel != 0)
            {
                previousTriggerLevelXP = MonoSingleton<SonicDash.Progress.ProgressLadderManager>.Instance.GetXpForLevel(triggerStringLevel - 1);
            }
            int nextTriggerLevelXP = MonoSingleton<SonicDash.Progress.ProgressLadderManager>.Instance.GetXpForLevel(triggerStringLevel);

            float deltaXPPartOne = m_currentExperience - previousTriggerLevelXP;
            float deltaXPPartTwo = (nextTriggerLevelXP - previousTriggerLevelXP);

            float progressVal = deltaXPPartOne / deltaXPPartTwo;

            return progressVal;
        }

        public float ProgressBarCurrentExperience()
        {
            return m_currentExperience;    
        }

        /// <summary>
        /// Turns a multiplier into a percentage bonus: 1.25 gives 25. The int cast truncates, so
        /// 1.255 gives 25; the decimal keeps the float's written value (1.3f lies just under 1.3).
        /// </summary>
        public int LevelMultiplierAsPercentageInt(float globalMultiplier)
        {
            decimal newMultiplier = ((decimal)globalMultiplier - 1.0m) * 100;
            int newMultiplierAsInt = (int)newMultiplier;
            return newMultiplierAsInt;
        }

        public string LevelMultiplierAsPercentageString(float globalMultiplier)
        {
            string newMultiplierString = "+" + LevelMultiplierAsPercentageInt(globalMultiplier).ToString() + "%";
            return newMultiplierString;
        }

        public string GlobalMultiplierAsPercentageString()
        {
            string globalMultiplierString = "+" + LevelMultiplierAsPercentageInt(PlayerState.Instance.GlobalMultiplier).ToString() + "%";
            return globalMultiplierString;
        }

        void OnEnable()
        {
            // Paused until PlayerStateLoadComplete seeds m_currentExperience, so Update does not
            // animate from an unset value.
            m_bPaused = true;
            HLEventDispatch.RegisterInterest("OnPauseXP", this);
            HLEventDispatch.RegisterInterest("PlayerStatePreLoadCompleteCheck", this);
            HLEventDispatch.RegisterInterest("PlayerStateLoadComplete", this);
            HLEventDispatch.RegisterInterest("OnPauseCounterReset", this);

            HLEventDispatch.RegisterInterest("MenuSystemPageClosed", this);
        }

        void Event_PlayerStatePreLoadCompleteCheck(PlayerState state)
        {
            // If current XP is more than max XP, then current level should not be > max level. They should both be capped.
            int newXp = Math.Min(state.XP, MonoSingleton<ProgressLadderManager>.Instance.GetMaxXP());
            // Only an over-max save is rewritten. XP drops to GetMaxXP, and the global multiplier
            // is raised to the level's cap value if that is higher, never lowered;
            // OnIncreaseXPLevel is raised inside the writer's using block.
            if (state.XP != newXp)
            {
                using(PlayerStateWriter psw = new PlayerStateWriter("XP Load Adjusted"))
                {
                    psw.PlayerState.SetXP(newXp);

                    float currentMultiplier = state.GlobalMultiplier;
                    float capMultiplier = MonoSingleton<ProgressLadderManager>.Instance.GetGlobalMultiplierForLevel(state.GetXPLevel);
                    float finalMultiplier = Mathf.Max(currentMultiplier, capMultiplier);

                    if (capMultiplier > currentMultiplier)
                    {
                        psw.PlayerState.SetGlobalMultiplier(finalMultiplier);
                    }
                    HLEventDispatch.GenerateEvent("OnIncreaseXPLevel");
                }
            }
        }

        void Event_PlayerStateLoadComplete(PlayerState state)
        {
            // Resumes from the saved animated amount and clears any pending level up.
            m_currentExperience = (int)state.ProgressLadderAnimatedXPAmount;
            m_bPaused = false;
            LevelUpPending = false;
        }

        void Update()
        {
            if(m_bPaused)
            {
                return;
            }

            // LevelUpPending is a flag usually used by UI to determine when to display the level up button on the Prog Ladder screen
            int currentAnimatedXP = PlayerState.Instance.ProgressLadderAnimatedXPAmount;
            int currentAnimatedLevel = MonoSingleton<ProgressLadderManager>.Instance.GetLevelForXp(currentAnimatedXP);

            int xpForLevelUp = MonoSingleton<ProgressLadderManager>.Instance.GetXpForLevel(currentAnimatedLevel);
            // The target stops at the next level threshold: with the animated amount in a level
            // whose threshold is 200 and saved XP of 350, the bar climbs to 200 and halts, and
            // LevelUpPending turns true unless 200 is the max XP.
            int newTargetXp = System.Math.Min(xpForLevelUp, PlayerState.Instance.XP);

            // Level Up Pending condition is when current animation progress bar value is >= what's needed for level up and the
            // level up is not the max XP.
            LevelUpPending = (m_currentExperience >= xpForLevelUp) && xpForLevelUp != MonoSingleton<ProgressLadderManager>.Instance.GetMaxXP();

            if (m_currentExperience < newTargetXp)
            {
                // Speed grows by m_progressAcceleration per second and XP grows by the speed, so
                // the bar accelerates until it reaches the target.
                m_currentProgressSpeed += m_progressAcceleration * Time.deltaTime;
                m_currentExperience += m_currentProgressSpeed * Time.deltaTime;

                // Round back down to the cap if the animation moves past it
                if(m_currentExperience >= newTargetXp)
                {
                    m_currentProgressSpeed = m_initialProgressSpeed;
                    m_currentExperience = newTargetXp;
                }
            }
        }

        void Event_OnPauseXP (bool bPaused)
        {
            if (bPaused)
            {
                m_pauseRequestCounter++;
            }
            else
            {
                if (m_pauseRequestCounter > 0)
                    --m_pauseRequestCounter;
            }

            // Pause requests nest: two pauses then one resume leave the count at 1 and the
            // animation paused, and extra resumes cannot push the count below 0.
            if (m_pauseRequestCounter == 0)
                m_bPaused = false;
            else
                m_bPaused = true;
        }

        void Event_OnPauseCounterReset()
        {
            // Drops all outstanding pause requests at once.
            m_pauseRequestCounter = 0;
            m_bPaused = false;
        }

        void Event_MenuSystemPageClosed(MenuPage currentPage)
        {
            // In the case that we are paused midway, we can resume animation to finish animation before re-entering PL screen.
            int animatedLevel = MonoSingleton<ProgressLadderManager>.Instance.GetLevelForXp(PlayerState.Instance.ProgressLadderAnimatedXPAmount);
            int currentLevel = MonoSingleton<ProgressLadderManager>.Instance.GetLevelForXp(PlayerState.Instance.XP);
            // Moves to the progress ladder only when it is already the next page and the animated
            // level trails the level of the saved XP.
            if(animatedLevel < currentLevel && MenuSystem.Instance.NextPageID == (int)MenuPageIdentifier.progressLadder) 
            {
                MenuSystem.Instance.MoveToPage(MenuPageIdentifier.progressLadder, false, null);
            }
        }
    }
}
