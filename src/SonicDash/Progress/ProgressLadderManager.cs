/*
 * Builds the XP ladder from serialized level items and grants each level's rewards. At Awake the
 * item list gets cumulative XP ranges and carried-forward multipliers. When the player state
 * loads, migration flags are cleared and recomputed, reward texts are filled in, and character and
 * feature unlock rewards are inserted into their levels. ProgressLevelAchieved then pays out one
 * level's rewards through a PlayerStateWriter and fills a shared interstitial list.
 * ShowRewardInterstitials queues dialog pages for that list and DeQueueInterstitialInfo hands out
 * its entries one at a time. Queries map between XP, level and global multiplier using the ranges
 * computed at Awake.
 */
namespace SonicDash.Progress
{
  using System.Collections.Generic;
  using Lorsalio;
  using SonicDash.Constants;
  using SonicDash.Inventory;
  using SonicDash.Player;
  using SonicDash.Player.Components;
  using SonicDash.UI;
  using SonicDash.UI.Content;
  using Lorsalio.Localisation;
  using UnityEngine;

  /// <summary>
  /// Unity also runs Awake in the editor because of this attribute, so the ranges and multipliers
  /// below are recomputed there as well.
  /// </summary>
  [ExecuteInEditMode]
  public class ProgressLadderManager : MonoSingleton<ProgressLadderManager>
  {
		/// <summary>
		/// Kind of a ladder reward; RewardItem switches on it, and GetHighestPriorityReward ranks
		/// Feature above CharacterAvailability above PrizeBox, ignoring MultiplierUpgrade.
		/// </summary>
		public enum RewardType
		{
			None,
			MultiplierUpgrade,
			PrizeBox,
			Feature,
			CharacterAvailability
		}

		/// <summary>
		/// Sum of every item's m_xpThreshold, set by UpdateXpLevelThresholds and returned by
		/// GetMaxXP.
		/// </summary>
		private int m_xpTotal;

		/// <summary>
		/// Serialized ladder, one item per level index; rewards are flagged and inserted into it at
		/// runtime, so after the player state loads its contents differ from the inspector data.
		/// </summary>
		[SerializeField]
		private List<ProgressLadderItem> m_progressLadderItemList;

		[SerializeField]
		private ProgressLadderMasterColours m_masterColours;

		public List<ProgressLadderItem> ProgressLadderItemList
		{
			get { return m_progressLadderItemList; }
		}

		/// <summary>
		/// Serialized XP values exposed read-only by the CharacterFirstEvolveXP,
		/// CharacterSecondEvolveXP and CharacterFinalEvolveXP properties.
		/// </summary>
		[SerializeField]
		private int m_characterFirstEvolveXP = 1000;

		[SerializeField]
		private int m_characterSecondEvolveXP = 2000;

		[SerializeField]
		private int m_characterFinalEvolveXP = 4000;

    /// <summary>
    /// Pending level-up popups shared across calls: ProgressLevelAchieved clears it, RewardItem
    /// adds to it, ShowRewardInterstitials enqueues one page per entry and DeQueueInterstitialInfo
    /// removes entries one at a time.
    /// </summary>
    private LevelUpInterstitialDialog.InterstitialListInfo interstitialList = new LevelUpInterstitialDialog.InterstitialListInfo();

		public ProgressLadderMasterColours GetMasterColours ()
		{
			return m_masterColours;
		}

		protected override void Awake ()
		{
			base.Awake ();

			// Both ladder passes here work only on serialized data, before any player state is
			// known; player-dependent work waits for PlayerStateLoadComplete.
			UpdateXpLevelThresholds ();

			UpdateMultiplierLevelValues ();

			// Registers this object for the two events matched by the Event_ handlers below;
			// load-complete is taken at high priority.
			HLEventDispatch.RegisterInterest ("PlayerStateLoadComplete", this, HLEventDispatch.Priority.High);
			HLEventDispatch.RegisterInterest ("PlayerStateMigrated", this);
		}

		/// <summary>
		/// Recomputes the player-dependent ladder data on each load: migration flags are cleared
		/// first so they come only from the state just loaded, then UpdateProgressionData reapplies
		/// them at the player's XP level.
		/// </summary>
		private void Event_PlayerStateLoadComplete (PlayerState state)
		{
			ResetProgressLadderList();
			UpdateProgressionData (state.GetXPLevel);
		}

		private void Event_PlayerStateMigrated (PlayerStateWriter writer, PlayerState migrationState, int newVersion)
		{
			// Only the move from profile API version 3 to version 4 seeds these values; every
			// other migration leaves them untouched.
			if(newVersion == 4 && migrationState.ProfileAPIVersion == 3)
			{
				// make sure we can see levels we already have the xp for
				writer.PlayerState.SetProgressLadderFirstXPAmount(PlayerState.Instance.XP);

				// make sure the xp amount displays correctly for migrated users
				writer.PlayerState.SetProgressLadderAnimatedXPAmount(PlayerState.Instance.XP);
			}
		}

		/// <summary>
		/// Turns per-level thresholds into cumulative ranges: each item's min is the running total
		/// through it and its max is the next item's min. With thresholds 0, 100, 200 the ranges
		/// are [0,100), [100,300) and 300 to 300, and the total is 300.
		/// </summary>
		private void UpdateXpLevelThresholds ()
		{
			int xpOffset = 0;

			int levelXPThreshold = 0;

			if (m_progressLadderItemList != null)
			{
				for (int i = 0 ; i < m_progressLadderItemList.Count ; i++)
				{
					levelXPThreshold = m_progressLadderItemList[i].m_xpThreshold;

					m_progressLadderItemList[i].m_levelXpMin = levelXPThreshold + xpOffset;

					// Sets the previous item's max to this item's min; at i = 0 it writes item 0's
					// own max, which i = 1 then overwrites.
					m_progressLadderItemList[System.Math.Max(i-1, 0)].m_levelXpMax = levelXPThreshold + xpOffset;
					xpOffset += levelXPThreshold;
				}

				// The last item has no successor, so its max equals its min and its range is
				// empty.
				m_progressLadderItemList[m_progressLadderItemList.Count - 1].m_levelXpMax = m_progressLadderItemList[m_progressLadderItemList.Count - 1].m_levelXpMin;
			}

			m_xpTotal = xpOffset;
		}

		/// <summary>
		/// Carries each level's multiplier forward from the most recent MultiplierUpgrade reward at
		/// or before it, starting from 1. Upgrades of 1.5 at level 2 and 2 at level 5 give 1 for
		/// levels 0 to 1, 1.5 for 2 to 4 and 2 from 5 on.
		/// </summary>
		private void UpdateMultiplierLevelValues ()
		{
			float lastMultiplierAmount = 1f;

			for (int i = 0 ; i < m_progressLadderItemList.Count ; i++)
			{
				if (m_progressLadderItemList[i].m_levelRewardList != null)
				{
					for (int j = 0 ; j < m_progressLadderItemList[i].m_levelRewardList.Count ; j++)
					{
						// If one level holds several upgrades, the last one in its list wins.
						if (m_progressLadderItemList[i].m_levelRewardList[j].m_rewardType == ProgressLadderManager.RewardType.MultiplierUpgrade)
						{
							lastMultiplierAmount = m_progressLadderItemList [i].m_levelRewardList [j].m_rewardQuantity;
						}
					}
				}

				m_progressLadderItemList[i].m_levelMultiplier = lastMultiplierAmount;
			}
		}

		/// <summary>
		/// Pays out the rewards of newLevel alone and saves the last XP amount animated on the
		/// ladder. It raises the stored global multiplier if the player's current level gives a
		/// higher one. Interstitials are shown only after the writer block ends.
		/// </summary>
		public void ProgressLevelAchieved (int lastProgressAmountAnimated, int previousLevel, int newLevel)
		{
      // Drops popups left from an earlier level-up so only this call's rewards are shown.
      interstitialList.Clear();

      using (PlayerStateWriter psWriter = new PlayerStateWriter("Progress Ladder Level Up"))
			{	
				psWriter.PlayerState.SetProgressLadderAnimatedXPAmount (lastProgressAmountAnimated);

				// An out-of-range level still saves the animated XP and checks the multiplier, but
				// grants nothing and sends no telemetry or event.
				if (newLevel >= 0 && newLevel < m_progressLadderItemList.Count)
				{
					var item = m_progressLadderItemList [newLevel];
					var rewardNames = new string[item.m_levelRewardList.Count];
					var rewardQuantities = new float[item.m_levelRewardList.Count];
					var rewardNotified = new bool[item.m_levelRewardList.Count];

					if (item != null)
					{
						for (int i = 0 ; i < item.m_levelRewardList.Count ; i++)
						{
							var reward = item.m_levelRewardList [i];
							rewardNames [i] = reward.m_rewardIdentifier;
							rewardQuantities [i] = reward.m_rewardQuantity;
							// Only Feature, PrizeBox and CharacterAvailability rewards count as
							// notified; RewardItem sends benefit telemetry just for those.
							rewardNotified [i] = reward.m_rewardType != ProgressLadderManager.RewardType.MultiplierUpgrade &&
								reward.m_rewardType != ProgressLadderManager.RewardType.None;

							// Rewards are processed in list order, which decides how RewardItem
							// pairs prize boxes with multiplier upgrades into combo popups.
							RewardItem (psWriter, reward, newLevel, rewardNotified[i]);
						}
					}

					SonicDash.Analytics.Telemetry.A27_PlayerLevelUp (previousLevel, newLevel, rewardNames, rewardQuantities, rewardNotified);

					HLEventDispatch.GenerateEvent ("OnIncreaseXPLevel");
				}

				// Both values are read from PlayerState.Instance, not through the writer, so the
				// level used is the one already stored.
				float currentGlobalMultiplier = PlayerState.Instance.GlobalMultiplier;
				float levelGlobalMultiplier = ProgressLadderManager.Instance.GetGlobalMultiplierForLevel (PlayerState.Instance.GetXPLevel);

				// Set the multiplier to the higher of the two.
				float newMultiplier = Mathf.Max (currentGlobalMultiplier, levelGlobalMultiplier);

				// The multiplier is only ever raised here; a lower level multiplier leaves the
				// stored one as it is.
				if (levelGlobalMultiplier > currentGlobalMultiplier)
				{
					psWriter.PlayerState.SetGlobalMultiplier (newMultiplier);
				}
			}

			// Publish interstitials last.  If we show some interstitials first,
			// Quest progression may be interrupted by an unlock or other event
			// that relies on the quest status being accurate.
			ShowRewardInterstitials ();
		}

		/// <summary>
		/// Opens a writer only when the animated XP differs from the stored value.
		/// </summary>
		public void UpdateLastProgressSeen (int lastXpAnimated)
		{
			if (lastXpAnimated != PlayerState.Instance.ProgressLadderAnimatedXPAmount)
			{
				using (PlayerStateWriter psWriter = new PlayerStateWriter("Progress Ladder Level Up"))
				{
					psWriter.PlayerState.SetProgressLadderAnimatedXPAmount (lastXpAnimated);
				}
			}
		}

		/// <summary>
		/// Applies one reward through the shared writer and queues its popup. A PrizeBox and a
		/// MultiplierUpgrade at the same level merge into one Combo entry, whichever arrives first.
		/// The later one removes the earlier entry and adds a Combo with the multiplier text and
		/// the prize text and image. Rewards flagged by migration are skipped entirely, telemetry
		/// included.
		/// </summary>
		private void RewardItem (PlayerStateWriter writer, ProgressLadderReward reward, int level, bool notify)
		{
			if (reward.m_disabledByMigration)
			{
				return;
			}
			
			switch (reward.m_rewardType)
			{
				case RewardType.None:
				{
					break;
				}
        case RewardType.PrizeBox:
          {
            // The prize goes to the inbox with its quantity truncated to an int, so 2.9 becomes 2.
            MonoSingleton<InboxManager>.Instance.AddItem(LanguageStringIdentifier.INBOX_PROGRESS_TITLE, LanguageStringIdentifier.INBOX_PROGRESS_PRIZE, reward.m_rewardIdentifier, (int)reward.m_rewardQuantity, writer);
            
            // A result of -1 means no multiplier popup is queued; one queued for a different level
            // stays separate.
            var multiplierUpgradeIndex = interstitialList.IndexOf(LevelUpInterstitialDialog.InterstitialRewardType.MultiplierUpgrade);

            if (multiplierUpgradeIndex != -1 && interstitialList[multiplierUpgradeIndex].level == level)
            {
              var multiplierInfo = interstitialList[multiplierUpgradeIndex];
              interstitialList.RemoveAt(multiplierUpgradeIndex);

              interstitialList.Add(new LevelUpInterstitialDialog.IntersititialRewardDisplayInfo(
                LevelUpInterstitialDialog.InterstitialRewardType.Combo,
                level,
                multiplierInfo.multiplierText,
                reward.m_text,
                string.Empty,
                string.Empty,
                string.Empty,
                CharacterDefines.Type.None,
                MenuPageIdentifier.None,
                reward.m_rewardImage));
            }
            else
            {
              interstitialList.Add(new LevelUpInterstitialDialog.IntersititialRewardDisplayInfo(
                LevelUpInterstitialDialog.InterstitialRewardType.PrizeBox,
                level,
                string.Empty,
                reward.m_text,
                string.Empty,
                string.Empty,
                string.Empty,
                CharacterDefines.Type.None,
                MenuPageIdentifier.None,
                reward.m_rewardImage));

            }
            break;
          }
        case RewardType.MultiplierUpgrade:
			    {
            // Mirrors the prize-box case: merge with a queued prize-box popup for this level,
            // otherwise queue a multiplier popup with no image.
            var prizeBoxIndex = interstitialList.IndexOf(LevelUpInterstitialDialog.InterstitialRewardType.PrizeBox);

            if (prizeBoxIndex != -1 && interstitialList[prizeBoxIndex].level == level)
            {
              var prizeBoxInfo = interstitialList[prizeBoxIndex];
              interstitialList.RemoveAt(prizeBoxIndex);

              interstitialList.Add(new LevelUpInterstitialDialog.IntersititialRewardDisplayInfo(
                LevelUpInterstitialDialog.InterstitialRewardType.Combo,
                level,
                reward.m_text,
                prizeBoxInfo.prizeboxText,
                string.Empty,
                string.Empty,
                string.Empty,
                CharacterDefines.Type.None,
                MenuPageIdentifier.None,
                prizeBoxInfo.characterPrizeboxImage));
            }
            else
            {

              interstitialList.Add(new LevelUpInterstitialDialog.IntersititialRewardDisplayInfo(
                LevelUpInterstitialDialog.InterstitialRewardType.MultiplierUpgrade,
                level,
                reward.m_text,
                string.Empty,
                string.Empty,
                string.Empty,
                string.Empty,
                CharacterDefines.Type.None,
                MenuPageIdentifier.None,
                null));
            }
            break;
			    }
          case RewardType.Feature:
			    {			    
            // The popup is queued only when the feature manager reports that it set an unlock
            // status for this level.
            bool statusWasSet = FeatureUnlockManager.Instance.TriggerUnlockForLevel (writer, level);

            if (statusWasSet)
			      {
              interstitialList.Add(new LevelUpInterstitialDialog.IntersititialRewardDisplayInfo(
                LevelUpInterstitialDialog.InterstitialRewardType.Feature,
                level,
                string.Empty,
                string.Empty,
                reward.m_featureInfo.m_name,
                string.Empty,
                string.Empty,
                CharacterDefines.Type.None,
                reward.m_featureInfo.m_showMeTargetPage,
                null));
            }
			    break;
			    }
          case RewardType.CharacterAvailability:
			    {
            // Character popups are always queued and never merged; name and ability texts are
            // localised here.
            interstitialList.Add(new LevelUpInterstitialDialog.IntersititialRewardDisplayInfo(
              LevelUpInterstitialDialog.InterstitialRewardType.Character,
              level,
              string.Empty,
              string.Empty,
              HLLanguage.Strings.GetString(reward.m_characterInfo.Name),
              HLLanguage.Strings.GetString(reward.m_characterInfo.AbilityDescription),
              HLLanguage.Strings.GetString(reward.m_characterInfo.AbilityShortDescription),
              reward.m_characterInfo.Character,
              MenuPageIdentifier.None,
              reward.m_characterInfo.m_characterImage));
			    break;
			    }
			    default:
			    {
			    	break;
			    }
			}

			// Telemetry is sent only when the vendor returns a product for the reward identifier.
			if (notify)
      {
				var prize = Vendor.Instance.GetProduct(reward.m_rewardIdentifier);
				if (prize != null)
        {
					SonicDash.Analytics.Telemetry.A2_BenefitGranted (
						prize,
            (int)reward.m_rewardQuantity,
						null,
            Lorsalio.ProvideContentSource.Reward,
						"LevelUpReward"
					);
				}
			}
		}

    /// <summary>
    /// Enqueues one level-up page per queued popup. The dialog state is read once before the loop,
    /// so while a page is opening or closing nothing is enqueued and the entries stay in the list.
    /// </summary>
    public void ShowRewardInterstitials()
    {
      DialogSystem.State dialogSystemState = DialogSystem.Instance.CurrentState;

      int count = interstitialList.Count;
      for (int i = 0; i < count; i++)
      {
        if (dialogSystemState != DialogSystem.State.ClosingPage && dialogSystemState != DialogSystem.State.OpeningPage)
        {
          DialogSystem.Instance.EnqueuePageAfterCurrent(DialogPageIdentifier.level_up_interstitial);
        }
      }
    }

    /// <summary>
    /// Hands out the next popup, preferring any PrizeBox, MultiplierUpgrade or Combo entry over the
    /// rest, then falling back to the first entry; returns null when the list is empty.
    /// </summary>
    public LevelUpInterstitialDialog.IntersititialRewardDisplayInfo DeQueueInterstitialInfo()
    {
      LevelUpInterstitialDialog.IntersititialRewardDisplayInfo info = null;

      foreach (var item in interstitialList)
      {
        if (item.type == LevelUpInterstitialDialog.InterstitialRewardType.PrizeBox || 
            item.type == LevelUpInterstitialDialog.InterstitialRewardType.MultiplierUpgrade ||
            item.type == LevelUpInterstitialDialog.InterstitialRewardType.Combo)
        {
          // The removal inside the foreach is followed at once by return, so enumeration never
          // continues over the changed list.
          interstitialList.Remove(item);
          return item;
        }
      }

      if (interstitialList.Count > 0)
      {
        info = interstitialList[0];
        interstitialList.RemoveAt(0);
      }

      return info;
    }

    public void AddInterstitialListDebug (LevelUpInterstitialDialog.IntersititialRewardDisplayInfo info)
    {
      interstitialList.Add (info);
    }

		/// <summary>
		/// Clears every migration flag, so the passes in UpdateProgressionData start each load with
		/// no reward disabled.
		/// </summary>
		private void ResetProgressLadderList ()
		{
			for (int i = 0; i < m_progressLadderItemList.Count; i++)
			{
				for (int j = 0; j < m_progressLadderItemList[i].m_levelRewardList.Count; j++)
				{
					m_progressLadderItemList[i].m_levelRewardList[j].m_disabledByMigration = false;
				}
			}
		}

		/// <summary>
		/// Order matters for display: character rewards are inserted at index 0 before feature
		/// rewards are, so on a level with both, the feature ends up first.
		/// </summary>
		private void UpdateProgressionData (int playerLevel)
		{
			UpdateMultipliers ();
			UpdatePrizeBoxes ();
			UpdateCharacterUnlockLevels (playerLevel);
			UpdateFeatureUnlockLevels (playerLevel);
		}

		/// <summary>
		/// Gives every MultiplierUpgrade reward a percentage text from XPProgressManager and clears
		/// its image. Migration_RemoveGlobalMultiplierPrizes runs first and flags the upgrades the
		/// player should not get.
		/// </summary>
		private void UpdateMultipliers ()
		{
			// Disable obsolete multipliers
			Migration_RemoveGlobalMultiplierPrizes ();

			float lastMultiplierAmount = 0.0f;

			for (int i = 0; i < m_progressLadderItemList.Count; i++)
			{
				for (int j = 0; j < m_progressLadderItemList[i].m_levelRewardList.Count; j++)
				{
					if (m_progressLadderItemList[i].m_levelRewardList[j].m_rewardType == RewardType.MultiplierUpgrade)
					{
						lastMultiplierAmount = m_progressLadderItemList [i].m_levelRewardList[j].m_rewardQuantity;
						m_progressLadderItemList[i].m_levelRewardList[j].m_text = XPProgressManager.Instance.LevelMultiplierAsPercentageString(lastMultiplierAmount);
						m_progressLadderItemList[i].m_levelRewardList[j].m_rewardImage = null;
					}
				}
			}
		}

		// Disable any multiplier unlocks that should not be available
		private void Migration_RemoveGlobalMultiplierPrizes ()
		{
			// The minimum XP value that we can see on the progress ladder
			int minXP = PlayerState.Instance.ProgressLadderFirstXPAmount;

			// The player's global multiplier value.  Can only ever increase
			// from its value when the player first downloads the game.
			float playerMultiplier = PlayerState.Instance.GlobalMultiplier;

			// For example, with a first visible XP of 500 and a player multiplier of 1.5, an
			// upgrade to 2 at a level with min 300 is flagged. An upgrade to 1.2 at a level with
			// min 800 is flagged too.
			for (int i = 0; i < m_progressLadderItemList.Count; i++)
			{
				if (m_progressLadderItemList [i].m_levelRewardList != null)
				{
					for (int j = 0; j < m_progressLadderItemList[i].m_levelRewardList.Count; j++)
					{
            var rewardListItem = m_progressLadderItemList[i].m_levelRewardList[j];
						if (rewardListItem.m_rewardType == RewardType.MultiplierUpgrade)
						{
							// Disabled if the player's first XP is greater than the level XP,
							// or if the current global multiplier is larger than the prize
							if (playerMultiplier > rewardListItem.m_rewardQuantity || minXP > m_progressLadderItemList [i].m_levelXpMin)
							{
								m_progressLadderItemList[i].m_levelRewardList[j].m_disabledByMigration = true;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Sets each PrizeBox reward's text from its product identifier, after flagging prize boxes
		/// on levels that start below the first visible XP; images are filled separately by
		/// UpdatePrizeBoxImages.
		/// </summary>
		private void UpdatePrizeBoxes ()
		{
			// This reassigns the prize descriptor based on the vend identifier.
			Migration_RemovePrizeBoxes ();

			for (int i = 0; i < m_progressLadderItemList.Count; i++)
			{
				for (int j = 0; j < m_progressLadderItemList[i].m_levelRewardList.Count; j++)
				{
					if (m_progressLadderItemList[i].m_levelRewardList[j].m_rewardType == RewardType.PrizeBox)
					{
						m_progressLadderItemList[i].m_levelRewardList[j].m_text = PrizeManager.Instance.ProductIdToPrizeText (m_progressLadderItemList[i].m_levelRewardList[j].m_rewardIdentifier);
					}
				}
			}
		}

		/// <summary>
		/// Replaces each PrizeBox reward's image with the one PrizeManager gives for its
		/// identifier; images change only when a caller runs this.
		/// </summary>
		public void UpdatePrizeBoxImages ()
		{
			for (int i = 0; i < m_progressLadderItemList.Count; i++)
			{
				for (int j = 0; j < m_progressLadderItemList[i].m_levelRewardList.Count; j++)
				{
					if (m_progressLadderItemList[i].m_levelRewardList[j].m_rewardType == RewardType.PrizeBox)
					{
            m_progressLadderItemList[i].m_levelRewardList[j].m_rewardImage = PrizeManager.Instance.ProductIdToPrizeImage(m_progressLadderItemList[i].m_levelRewardList[j].m_rewardIdentifier);
					}
				}
			}
		}


		/// <summary>
		/// Flags every PrizeBox on any level whose min XP is below the first XP visible on the
		/// ladder, so RewardItem skips them.
		/// </summary>
		private void Migration_RemovePrizeBoxes ()
		{
			// The minimum XP value that we can see on the progress ladder
			int minXP = PlayerState.Instance.ProgressLadderFirstXPAmount;

			for (int i = 0; i < m_progressLadderItemList.Count; i++)
			{
        if (minXP > m_progressLadderItemList[i].m_levelXpMin)
        {
          for (int j = 0; j < m_progressLadderItemList[i].m_levelRewardList.Count; j++)
          {
            var rewardListItem = m_progressLadderItemList[i].m_levelRewardList[j];
            if (rewardListItem.m_rewardType == RewardType.PrizeBox)
            {
              m_progressLadderItemList[i].m_levelRewardList[j].m_disabledByMigration = true;
            }
          }
        }
			}
		}

		/// <summary>
		/// Adds a CharacterAvailability reward for each character with a positive unlock level, if
		/// it is still locked or the player has reached that level. The reward goes to the ladder
		/// item whose index equals the unlock level. A level that already holds any character
		/// reward gets no second one, which also keeps repeated loads from adding it again.
		/// </summary>
		private void UpdateCharacterUnlockLevels (int playerLevel)
		{			
			if (m_progressLadderItemList != null)
			{
        // Get list of available characters. 
        foreach (CharacterDefines.Type character in System.Enum.GetValues(typeof(CharacterDefines.Type)))
        {
					// Skip None, whose information is the base one (Characters/None_info)
					if (character == CharacterDefines.Type.None)
					{
						continue;
					}

          TeamSwapCharacterInformation characterInfo = CharacterInformationController.Instance.GetTeamSwapCharacterInformation(character);

          if (characterInfo.m_unlocksAtLevel > 0)
          {
            // Check whether character is unlocked or not. 
            // If its NOT unlocked, or if the XP level is at least the char's initial unlock level, load it into the ladder.
            if ((false == CharacterUnLocks.Instance.GetIsUnlocked(characterInfo.Character)) || playerLevel >= characterInfo.m_unlocksAtLevel)
            {
              // Set fields based on character info.
              ProgressLadderReward reward = new ProgressLadderReward();
              reward.m_rewardType = RewardType.CharacterAvailability;
              reward.m_rewardIdentifier = System.Enum.GetName(typeof(CharacterDefines.Type), character);
              reward.m_rewardImage = characterInfo.m_junctionImage;
              reward.m_text = reward.m_rewardIdentifier;
              reward.m_characterInfo = characterInfo;
              reward.m_featureInfo = null;

              // Insert the reward into the level where it originally unlocks.
              int unlockLevel = characterInfo.m_unlocksAtLevel;

              // Unlock levels at or beyond the ladder's length are dropped.
              if (unlockLevel < m_progressLadderItemList.Count)
              {
                // Don't insert the reward more than once.
                bool characterUnlockFound = false;
                for (int j = 0 ; j < m_progressLadderItemList[unlockLevel].m_levelRewardList.Count ; j++)
                {
                  if (m_progressLadderItemList[unlockLevel].m_levelRewardList[j].m_rewardType == RewardType.CharacterAvailability)
                  {
                    characterUnlockFound = true;
                  }
                }

                if (characterUnlockFound == false)
                {
                  // Insert the reward at the Beginning.
                  m_progressLadderItemList[unlockLevel].m_levelRewardList.Insert(0, reward);
                }
              }
            }            
					}
				}
			}
		}

		/// <summary>
		/// Adds at most one Feature reward per level, taken from the feature manager by level
		/// index. On levels above the player's, features whose status check returns true are left
		/// out; at or below the player's level they are always added. A rerun finds the earlier
		/// insert and adds nothing.
		/// </summary>
		private void UpdateFeatureUnlockLevels (int playerLevel)
		{
			if (m_progressLadderItemList != null)
			{
				for (int i = 0; i < m_progressLadderItemList.Count; i++)
				{
					UnlockableFeature feature;

					// Query whether or not a feature is unlocking at this level, and return the Unlockable Feature
					// if it exists.
					if (FeatureUnlockManager.Instance.GetFeatureUnlockForLevel (i, out feature))
					{
						// Only add this feature if no features are currently set to unlock on this XP level.
						bool featureUnlocking = false;
						for (int j = 0; j < m_progressLadderItemList [i].m_levelRewardList.Count; j++)
						{
							if (m_progressLadderItemList [i].m_levelRewardList [j].m_rewardType == RewardType.Feature)
							{
								featureUnlocking = true;
							}
						}

						if (!featureUnlocking)
						{
							// only show locked features as unlocks on levels above the player's level
							if(i > playerLevel && FeatureUnlockManager.Instance.CheckFeatureUnlockStatus(feature))
							{
								continue;
							}

							// Set fields based on Unlockable Feature info.
							ProgressLadderReward reward = new ProgressLadderReward ();
							reward.m_rewardType = RewardType.Feature;
							reward.m_rewardIdentifier = feature.m_name;
							reward.m_rewardImage = feature.m_image;
							reward.m_text = HLLanguage.Strings.GetString (feature.m_localisationId);
							reward.m_characterInfo = null;
							reward.m_featureInfo = feature;

							// Insert the reward at the beginning.
							// This means any prizebox that unlocks on the same level will be shown in the AwardInterstitial _after_ a Feature unlock.
							m_progressLadderItemList [i].m_levelRewardList.Insert (0,reward);
						}
					}
				}
			}
		}

		public int CharacterFirstEvolveXP
		{
			get { return m_characterFirstEvolveXP; }
		}

		public int CharacterSecondEvolveXP
		{
			get { return m_characterSecondEvolveXP; }
		}

		public int CharacterFinalEvolveXP
		{
			get { return m_characterFinalEvolveXP; }
		}

		/// <summary>
		/// Returns the XP at which the level ends, clamped to the last level, whose end is the
		/// total. With thresholds 0, 100, 200, level 1 gives 300 and level 7 also gives 300.
		/// </summary>
		public int GetXpForLevel (int level)
		{
			level = Mathf.Min (level, m_progressLadderItemList.Count - 1);
			return m_progressLadderItemList [level].m_levelXpMax;
		}

		/// <summary>
		/// Finds the level whose half-open range holds xp; XP that fits no range, including
		/// anything at or above the total, maps to the last level. With thresholds 0, 100, 200, xp
		/// 99 gives 0, 100 gives 1 and 300 gives 2.
		/// </summary>
		public int GetLevelForXp (int xp)
		{
			for (int i = 0; i < m_progressLadderItemList.Count; i++)
			{
				if (xp >= m_progressLadderItemList [i].m_levelXpMin && xp < m_progressLadderItemList [i].m_levelXpMax)
				{
					return i;
				}
			}

			return (m_progressLadderItemList.Count - 1);
		}

		/// <summary>
		/// Level 0, negative levels and levels past the end all give 1; any other level gives the
		/// carried-forward multiplier computed at Awake.
		/// </summary>
		public float GetGlobalMultiplierForLevel (int level)
		{
			float multiplier = 1.0f;

			if (m_progressLadderItemList != null && level > 0 && level < m_progressLadderItemList.Count)
			{
				multiplier = m_progressLadderItemList [level].m_levelMultiplier;
			}

			return multiplier;
		}

		public int GetMaxXP ()
		{
			return m_xpTotal;
		}

		public int GetMaxXpLevel ()
		{
			// The level they would get if they got every last XP.
			return m_progressLadderItemList.Count - 1;
		}
  }

  /// <summary>
  /// One ladder level: the serialized threshold, the range and multiplier derived from it at Awake,
  /// and its rewards.
  /// </summary>
  [System.Serializable]
  public class ProgressLadderItem
  {
		/// <summary>
		/// XP needed to get from the previous level to this one; the cumulative range is derived
		/// from it.
		/// </summary>
		public int m_xpThreshold;

		public int m_levelXpMin;
		public int m_levelXpMax;

		public float m_levelMultiplier;

		public List<ProgressLadderReward> m_levelRewardList = new List<ProgressLadderReward> ();

		/// <summary>
		/// Picks the reward kind to feature for this level: any Feature beats any
		/// CharacterAvailability, which beats any PrizeBox; a level with only multiplier upgrades
		/// gives None.
		/// </summary>
		public ProgressLadderManager.RewardType GetHighestPriorityReward (int level)
		{
			bool hasFeatureUnlock = false;
			bool hasCharacterUnlock = false;
			bool hasPrizeBox = false;

			for (int i = 0; i < m_levelRewardList.Count; ++i)
			{
				if (m_levelRewardList[i].m_rewardType == ProgressLadderManager.RewardType.Feature)
				{
					hasFeatureUnlock = true;
				}

				if (m_levelRewardList[i].m_rewardType == ProgressLadderManager.RewardType.CharacterAvailability)
				{
					hasCharacterUnlock = true;
				}

				if(m_levelRewardList[i].m_rewardType == ProgressLadderManager.RewardType.PrizeBox)
				{
					hasPrizeBox = true;
				}
			}

			if (hasFeatureUnlock)
			{
				return ProgressLadderManager.RewardType.Feature;
			}

			if (hasCharacterUnlock)
			{
				return ProgressLadderManager.RewardType.CharacterAvailability;
			}

			if (hasPrizeBox)
			{
				return ProgressLadderManager.RewardType.PrizeBox;
			}

			return ProgressLadderManager.RewardType.None;
		}
  }
}
