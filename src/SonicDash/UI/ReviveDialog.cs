/*
 * Dialog that offers a revive or lets the player decline, in which case the current character is
 * killed. ReviveDialogButtonSetup fills the display properties from the enrolled event or the
 * current mission, colours the banners for the current character, then shows the revive buttons
 * that Team allows. Revive has a VIP path, a rewarded advert path and a paid purchase path.
 * Revive, DontRevive and ShowVipDialog share m_reviveRequested, which Show resets, so only one
 * choice acts per showing. A failed purchase queues the dialog again.
 */
using UnityEngine;


using Lorsalio.Localisation;

using SonicDash.Analytics;

using SonicDash.Inventory;

using SonicDash.Missions;

using SonicDash.Events;

using SonicDash.UI.Content;

using SonicDash.Player;

using SonicDash.Vip;



namespace SonicDash.UI
{
	public class ReviveDialog : DialogPage
	{
		/// <summary>
		/// Reads the per-run paid revive stat as an index, or 0 without PlayerStats. Revive passes
		/// the same stat as PurchaseIndex, so the displayed cost index matches the one sent to the
		/// vendor. The empty setter discards any assigned value.
		/// </summary>
		public int ReviveCostIndex
		{
			get
			{ 
				if (PlayerStats.Instance != null)
				{
					return (int)PlayerStats.Instance.GetStat(PlayerStats.Stat.PaidRevive_Run);
				}
				return 0;
			}
			private set { }
		}

		/// <summary>
		/// Mirrors the non-advert product choice in Revive: "Revive_UsedFreeRevive" once
		/// FreeVideoRevive_Run is above 0, otherwise "Revive".
		/// </summary>
		public string ReviveCostProduct
		{
			get
			{ 
				string product = "Revive";
				if (PlayerStats.Instance != null)
				{
					bool hasFreeRevives = PlayerStats.Instance.GetStat(PlayerStats.Stat.FreeVideoRevive_Run) > 0;
					if (hasFreeRevives)
					{
						product = "Revive_UsedFreeRevive";
					}
				}
				return product;
			}
			private set { }
		}

		/// <summary>
		/// Needs both the VipManager and Team instances; if either is missing, VIP revive counts as
		/// unavailable.
		/// </summary>
		public bool IsVipReviveAvailable
		{
			get
			{
				if(VipManager.Instance != null && Team.Instance != null) {
					return Team.Instance.CanVipRevive();
				}
				return false;
			}
			private set {}
		}
		/// <summary>
		/// Red star ring total as display text, "0" when PlayerState is absent.
		/// </summary>
		public string CurrentRSR
		{
			get
			{
				if(PlayerState.Instance != null) {
					return PlayerState.Instance.RedStarRings.ToString ();
				}
				return "0";
			}

			private set{ }
		}
		/// <summary>
		/// Ring total as display text, "0" when PlayerState is absent.
		/// </summary>
		public string CurrentRings
		{
			get
			{
				if(PlayerState.Instance != null) {
					return PlayerState.Instance.Rings.ToString ();
				}
				return "0";
			}
			private set{ }
		}

		public string Heading { get; private set; }
		public string Title { get; private set; }
		public string Goal { get; private set; }
		public string Score { get; private set; }
		public string ProgressPercentString { get; private set; }
		public float ProgressFactor { get; private set; }

		/// <summary>
		/// Set only by SetupPrizeImage, which leaves them unchanged when PrizeManager is absent.
		/// </summary>
		public Sprite PrizeImage { get; set; }
		public string PrizeName { get; set; }
		[SerializeField] private GameObject[] m_characterPortraits;
		[SerializeField] private GameObject[] m_characterBackgrounds;
		/// <summary>
		/// Percentages from 0 to 100, shared by GetMissionPriority and GetStringForProgress; at the
		/// default 85 and 50, a progress of 60 counts as low-tier but not high-tier.
		/// </summary>
		[SerializeField] private float m_missionPriorityThresholdHigh = 85.0f;
		[SerializeField] private float m_missionPriorityThresholdLow = 50.0f;

		public bool ShowPrizeImage
		{
			get { return m_showPrizeImage; }
			private set { m_showPrizeImage = value; }
		}
		/// <summary>
		/// Keeps its value across showings, so a later setup that never calls SetupPrizeImage
		/// inherits the last result.
		/// </summary>
		private bool m_showPrizeImage = true;

		/// <summary>
		/// True once the player has committed to a choice in this showing; blocks further Revive,
		/// DontRevive and VIP dialog requests.
		/// </summary>
		bool m_reviveRequested = false;

		public override void Show(object parameters)
		{
			// Cleared before base.Show so a dialog queued again after a failed purchase accepts
			// input.
			m_reviveRequested = false;

			base.Show(parameters);
		}

		public override void Hide()
		{
			base.Hide();
		}

		public void Revive(bool advert)
		{
			if (m_reviveRequested)
			{
				return;
			}
			// Set after the CanRevive check, so a refused revive leaves the other buttons working.
			if (!Team.Instance.CanRevive (advert)) {
				return;
			}
			m_reviveRequested = true;

			DialogSystem.Instance.CloseAllPages();
			// VIP revive takes priority over both advert and paid revives, whichever button was
			// pressed.
			if (IsVipReviveAvailable)
			{
				// A VIP revive spends no currency, hence no currency type and a quantity of 0.
				Team.Instance.Revive(false, null, 0);
			}
			else
			{
				// Example: advert false with FreeVideoRevive_Run at 1 gives product
				// "Revive_UsedFreeRevive" but PayWithIncentivisedAd false, so the callback takes
				// the currency branch.
				bool rewardedRevive = advert || PlayerStats.Instance.GetStat(PlayerStats.Stat.FreeVideoRevive_Run) > 0;
				string product = rewardedRevive ? "Revive_UsedFreeRevive" : "Revive";
				Vendor.PurchaseContext context = new Vendor.PurchaseContext(product);
				context.PayWithIncentivisedAd = advert;
				context.PurchaseIndex = (int)PlayerStats.Instance.GetStat(PlayerStats.Stat.PaidRevive_Run);
				MonoSingleton<Vendor>.Instance.AttemptPurchase(
					context,
					new Vendor.OnPurchaseComplete((bool success, PlayerStateWriter w, Vendor.VendorContext c) =>
					{
						if (success)
						{
							var purchaseContext = (Vendor.PurchaseContext)c;
							// Advert-paid revives report no currency to Team.
							if (purchaseContext.PayWithIncentivisedAd)
							{
								Team.Instance.Revive(true, null, 0);
							}
							else
							{
								int quantity;
								VendorProduct.ProductCost.Type currencyType;
								// The cost is recomputed from the same product and context so Team
								// is told which currency and how much was spent.
								Vendor.Instance.GetProduct(c.ProductID).CalculateCost((Vendor.PurchaseContext)c, out quantity, out currencyType);
								Team.Instance.Revive(false, currencyType, quantity);
							}
						}
						else
						{
							// The pages were closed before purchasing, so a failure puts the
							// revive dialog back in the queue and undoes any pause so the player
							// can choose again.
							DialogSystem.Instance.EnqueuePage(DialogPageIdentifier.revive);
							if (PauseSystem.Instance.IsPaused)
							{
								PauseSystem.Instance.RequestUnpause();
							}
						}
						// The callback returns true on both success and failure.
						return true;
					}));
			}
		}

		public void DontRevive()
		{
			if (DialogSystem.Instance.CurrentState != PageStackSystem<DialogPage>.State.Open) 
			{
				// Don't treat button presses off the back of double touches as valid
				return;
			}
			// A choice already made in this showing makes the press do nothing.
			if (m_reviveRequested)
			{
				return;
			}

			m_reviveRequested = true;

			Team.Instance.CurrentCharacter.KillPlayer();
		}

		/// <summary>
		/// Opens the VIP page only while no revive or decline has been chosen.
		/// </summary>
		public void ShowVipDialog()
		{
			if (m_reviveRequested == false)
			{
				DialogSystem.Instance.ShowPage(DialogPageIdentifier.vip_main);
			}
		}

		/// <summary>
		/// Must run before the buttons are shown. Display text and banners are set first; then
		/// either the VIP revive button or the standard revive group is shown. Within the standard
		/// group, the VIP purchase button appears only for non-VIP players.
		/// </summary>
		public void ReviveDialogButtonSetup()
		{
			UpdateDisplayProperties();
			UpdateBannerGradients();


			GameObject vipReviveButton = GetNamedReference("VIPRevive");
			GameObject standardReviveButton = GetNamedReference("StandardRevive");
			GameObject freeReviveButton = GetNamedReference("Button_freerevive");
			GameObject gemReviveButton = GetNamedReference("Button_ringrevive");
			GameObject vipPurchaseButton = GetNamedReference("Button_BuyVIP");
			if (IsVipReviveAvailable) {
				if (vipReviveButton) {
					vipReviveButton.SetActive(true);
				}
				standardReviveButton.SetActive(false);
			} else {
				if (vipReviveButton) {
					vipReviveButton.SetActive(false);
				}
				standardReviveButton.SetActive(true);

				if (vipPurchaseButton) {
					vipPurchaseButton.SetActive(VipManager.Instance.IsVip == false);
				}

				// Only add the free revive button if the player has not used up their video revive
				if (freeReviveButton != null) {
					// Without a Team instance, the advert revive button is hidden.
					bool canRevive = false;
					if (Team.Instance != null) {
						canRevive = Team.Instance.CanRevive(true);
					}
					freeReviveButton.SetActive(canRevive);
				}

				// Only add the Revive for Gems button if the player can afford to purchase it
				if (gemReviveButton != null) {
					var canPurchase = false;

					// The button is toggled only when it has a UI Button component and Team
					// exists; otherwise its active state is left as it was.
					var revive = gemReviveButton.GetComponent<UnityEngine.UI.Button>();
					if (revive != null && Team.Instance != null)
					{
						canPurchase = Team.Instance.CanRevive(false);
						gemReviveButton.SetActive(canPurchase);
					}
				}
			}
		}

		/// <summary>
		/// ShowPrizeImage follows only the product id: any non-empty id turns it on, even when
		/// PrizeManager is missing, and an empty id turns it off, which keeps the matching
		/// container hidden.
		/// </summary>
		private void SetupPrizeImage(string reward)
		{
			if (PrizeManager.Instance != null)
			{
				PrizeImage = PrizeManager.Instance.ProductIdToPrizeImage(reward);
				PrizeName = PrizeManager.Instance.ProductIdToPrizeText(reward);
			}
			ShowPrizeImage = reward.Length > 0;
		}

		protected override string CameraTagForCanvas()
		{
			return "Dialog Camera";
		}

		private void UpdateDisplayProperties()
		{
			// Placeholder values, overwritten by whichever path below applies.
			Heading = "Heading Text";
			Goal = "Goal Text";
			ProgressFactor = 0.5f;
			ProgressPercentString = "50%";

			GameObject missionContainer = GetNamedReference("MissionContainer");
			GameObject progressEventContainer = GetNamedReference("ProgressEventContainer");
			GameObject rankingEventContainer = GetNamedReference("RankingEventContainer");

			// All three containers start hidden, and at most one is shown again. An enrolled event
			// takes precedence over missions.
			missionContainer.SetActive(false);
			progressEventContainer.SetActive(false);
			rankingEventContainer.SetActive(false);

			if (EventsController.Instance != null && EventsController.Instance.HasEnrolledEvent())
			{
				var eventData = EventsController.Instance.LastActiveEvent;
				// Example: PercentageComplete of 87.4 gives "87%" and a ProgressFactor of 0.874.
				ProgressPercentString = eventData.PercentageComplete().ToString("N0") + "%";
				ProgressFactor = eventData.PercentageComplete() / 100.0f;
				
				Title = eventData.Title;
				Goal = eventData.Info;
				
				// Progress, daily, global and unknown events show their progress; ranking events
				// take the ranking path.
				if (eventData.EventClassification == EventDefinition.Classification.Progress || 
				                 eventData.EventClassification == EventDefinition.Classification.Daily || 
				                 eventData.EventClassification == EventDefinition.Classification.Unknown || 
				                 eventData.EventClassification == EventDefinition.Classification.Global)
				{
					Heading = GetStringForProgress(eventData.PercentageComplete());
					// Progress events advertise the top prize of their last progress reward.
					var reward = eventData.GetProgressReward(eventData.GetNumProgressRewards()-1);

					string productId;
					int quantity;
					
					reward.GetTopPrize(out productId, out quantity);
					SetupPrizeImage(productId);
					if (ShowPrizeImage)
					{
						progressEventContainer.SetActive(true);
					}
				}
				else 
				{
					// A ranking event passes 0 progress, which yields MESSAGE_REVIVE_MOTIVATION_3
					// with the default thresholds.
					Heading = GetStringForProgress(0.0f);
					Score = string.Format(HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_REVIVE_YOUR_SCORE), eventData.Progress);
					
					// The first ranking reward's top prize is the default, replaced below when a
					// closer target reward is found.
					var reward = eventData.GetRankingReward(0);
					string productId;
					int quantity;

					reward.GetTopPrize(out productId, out quantity);
					SetupPrizeImage(productId);

					int currentRank, numRanked;
					eventData.LocalPlayerRanking(out currentRank, out numRanked);

					// Stays 0 unless estimated. A ranked player gets an estimate only when current
					// progress beats the stored score at index currentRank - 1. An unranked player
					// is always estimated from progress.
					int estimatedRank = 0;
					if(currentRank > 0) {
						long availableProgress = eventData.Progress;
						long bestUserTime      = eventData.GetUserScore(currentRank - 1);
						if(availableProgress > bestUserTime) {
							estimatedRank = eventData.EstimateRank(availableProgress);
						}
					} else {
						estimatedRank = eventData.EstimateRank(eventData.Progress);
					}

					var friendbanner = GetNamedReference("FriendBanner");
					if (friendbanner != null)
					{
						var rankingEventEntry = friendbanner.GetComponent<RankingEventEntry>();
						if (rankingEventEntry != null)
						{
							// Example: no estimate and currentRank 5 gives a target of 5. That is
							// above 2, so the friend banner shows, and the reward index is taken
							// from zero-based rank 4. Targets of 1 or 2 hide the banner.
							int rankToTarget = estimatedRank > 0 ? estimatedRank : currentRank;
							if (rankToTarget > 2)
							{
								rankingEventEntry.gameObject.SetActive(true);

								int targetReward = eventData.CalcRewardIndexFromRank(rankToTarget - 1);

								if (targetReward > 0)
								{
									// The reward one tier above the target; its Threshold minus 1
									// is passed as the rank to show, and its top prize replaces
									// the default prize.
									EventReward closestFriendReward = eventData.GetRankingReward(targetReward - 1);
									int rank = closestFriendReward.Threshold - 1;

									rankingEventEntry.RefreshLayout(eventData, null, rank);

									closestFriendReward.GetTopPrize(out productId, out quantity);
									SetupPrizeImage(productId);
								}
								else
								{
									rankingEventEntry.RefreshLayout(eventData, null, 0);
								}
							}
							else
							{
								rankingEventEntry.gameObject.SetActive(false);
							}
						}
					}

					// The ranking container appears only when the final prize product id is
					// non-empty.
					if (ShowPrizeImage)
					{
						rankingEventContainer.SetActive(true);
					}
				}
			}
			else if (MissionManager.Instance != null)
			{
				var currentMission = GetMissionToDisplay();

				if (currentMission == null)
				{
					// With no mission to show, the lowest motivation heading is used and the
					// prize, and with it the mission container, is hidden.
					Heading = HLLanguage.Strings.GetString(LanguageStringIdentifier.MESSAGE_REVIVE_MOTIVATION_3);
					SetupPrizeImage(string.Empty);
				}
				else
				{

					ProgressFactor = currentMission.CalculateProgressFactor();
					// Example: a factor of 0.9 gives 90, shown as "90%" with
					// MESSAGE_REVIVE_MOTIVATION_1 at the default high threshold of 85.
					float progressPercent = ProgressFactor * 100.0f;

					Goal = currentMission.Description;
					ProgressPercentString = progressPercent.ToString("N0") + "%";
					Heading = GetStringForProgress(progressPercent);

					Reward reward = currentMission.GetComponent<Reward>();
					// Without a Reward component, ShowPrizeImage keeps whatever value it last had.
					if (reward != null)
					{
						SetupPrizeImage(reward.ProductID);
					}
					if (ShowPrizeImage)
					{
						missionContainer.SetActive(true);
					}
				}
			}
		}

		
		/// <summary>
		/// Recolours every TeamColouriserGradient under the dialog, including inactive ones. Then
		/// it shows only the portrait and background at index character type minus 1; for example,
		/// type 3 shows index 2. The backgrounds array is indexed in step with the portraits.
		/// </summary>
		private void UpdateBannerGradients()
		{
			TeamColouriserGradient[] update = GetComponentsInChildren<TeamColouriserGradient>(true);
			
			for (int i = 0; i < update.Length; ++i)
			{
				update[i].Colourise(Team.Instance.CurrentCharacter.GetCharacterType());
			}

			int portraitToShowIndex = (int)Team.Instance.CurrentCharacter.GetCharacterType() - 1;

			for (int i = 0; i < m_characterPortraits.Length; i++)
			{
				bool show = i == portraitToShowIndex;

				m_characterPortraits[i].SetActive(show);
				m_characterBackgrounds[i].SetActive(show);
			}
		}

		/// <summary>
		/// Scores a mission from 0 to 5. Passing the high threshold adds 2 on top of the 2 for the
		/// low one, and one-run missions add 1. Example with the defaults: 90% progress on a
		/// one-run mission gives 5, and 60% gives 3.
		/// </summary>
		private int GetMissionPriority(Mission m)
		{
			int priority = 0;

			float progressPercent = m.CalculateProgressFactor() * 100.0f;
			if (progressPercent >= m_missionPriorityThresholdHigh)
			{
				priority += 2;
			}

			if (progressPercent >= m_missionPriorityThresholdLow)
			{
				priority += 2;
			}

			if (m.m_InOneRun )
			{
				priority += 1;
			}
			return priority;
		}

		/// <summary>
		/// Chooses between the in-run mission and the saved mission. If only one exists, it is
		/// returned even when complete. If both exist, a complete one loses to an incomplete one,
		/// and null is returned when both are complete. Otherwise the higher priority wins, then
		/// the higher progress factor, with exact ties going to the saved mission.
		/// </summary>
		private Mission GetMissionToDisplay()
		{
			var runMission = MissionManager.Instance.GetCurrentMission(true);
			var savedMission = MissionManager.Instance.GetCurrentMission(false);
			
			if (runMission == null && savedMission == null)
			{
				return null;
			}
			else if (runMission == null)
			{
				return savedMission;
			}
			else if (savedMission == null)
			{
				return runMission;
			}
			
			if (runMission.Complete && savedMission.Complete)
			{
				return null;
			}
			else if (runMission.Complete)
			{
				return savedMission;
			}
			else if (savedMission.Complete)
			{
				return runMission;
			}
			
			int runMissionPriority = GetMissionPriority(runMission);
			int savedMissionPriority = GetMissionPriority(savedMission);
			
			if (runMissionPriority > savedMissionPriority)
			{
				return runMission;
			}
			else if (savedMissionPriority > runMissionPriority)
			{
				return savedMission;
			}
			
			// Priorities match, so try to see if one is near completion
			if (runMission.CalculateProgressFactor() > savedMission.CalculateProgressFactor())
			{
				return runMission;
			}
			else
			{
				return savedMission;
			}
		}

		/// <summary>
		/// Takes a percentage, not a factor. Example with the defaults: 100 or more gives COMPLETE,
		/// 85 to 99 gives MOTIVATION_1, 50 to 84 gives MOTIVATION_2, and anything lower gives
		/// MOTIVATION_3.
		/// </summary>
		string GetStringForProgress( float progressPercent )
		{
			if (progressPercent >= 100.0f)
			{
				return HLLanguage.Strings.GetString(LanguageStringIdentifier.MESSAGE_REVIVE_MOTIVATION_COMPLETE);
			}
			else if (progressPercent >= m_missionPriorityThresholdHigh)
			{
				return HLLanguage.Strings.GetString(LanguageStringIdentifier.MESSAGE_REVIVE_MOTIVATION_1);
			}
			else if (progressPercent >= m_missionPriorityThresholdLow)
			{
				return HLLanguage.Strings.GetString(LanguageStringIdentifier.MESSAGE_REVIVE_MOTIVATION_2);
			}
			return HLLanguage.Strings.GetString(LanguageStringIdentifier.MESSAGE_REVIVE_MOTIVATION_3);
		}
	}
}
