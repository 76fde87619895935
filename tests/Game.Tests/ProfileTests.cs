using System.IO;
using System.Linq;
using SonicDash;
using SonicDash.Constants;
using SonicDash.Inventory;
using SonicDash.Player;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ProfileTests : EngineTest
    {
        public ProfileTests()
        {
            ProfileTestScene.NewSaveFolder();
            ProfileTestScene.ResetDialogs();
        }

        [Fact]
        public void ProfileSurvivesSaveAndAFreshLoad()
        {
            ProfileTestScene.Boot();
            PlayerState start = PlayerState.Instance;
            int startRings = start.Rings, startFree = start.RedStarRingsFree, startPurchased = start.RedStarRingsPurchased;
            ProfileTestScene.Write(p =>
            {
                p.AddRings(250);
                p.AddFreeRedStarRings(3);
                p.AddPurchasedRedStarRings(4);
                p.AddXP(1200);
                p.SetMusicVolume(0.25f);
            });
            CharacterUnLocks.Instance.UnLock(CharacterDefines.Type.Tails);
            Assert.False(CharacterUnLocks.Instance.GetIsUnlocked(CharacterDefines.Type.Amy));

            EngineHost.Reset();
            ProfileTestScene.Boot();

            PlayerState state = PlayerState.Instance;
            Assert.Equal(startRings + 250, state.Rings);
            Assert.Equal(startFree + 3, state.RedStarRingsFree);
            Assert.Equal(startPurchased + 4, state.RedStarRingsPurchased);
            Assert.Equal(1200, state.XP);
            Assert.Equal(0.25f, state.MusicVolume);
            Assert.True(CharacterUnLocks.Instance.GetIsUnlocked(CharacterDefines.Type.Tails));
            Assert.False(CharacterUnLocks.Instance.GetIsUnlocked(CharacterDefines.Type.Amy));
        }

        [Fact]
        public void UnreadableSavedStateStartsANewProfile()
        {
            ProfileTestScene.Boot();
            int startRings = PlayerState.Instance.Rings;
            ProfileTestScene.Write(p => p.AddRings(250));
            HLPropertyStore.Save();
            EngineHost.Reset();
            string[] lines = File.ReadAllLines(ProfileTestScene.SaveFile)
                .Select(line => line.StartsWith("PSM_BasePlayerState\t") ? "PSM_BasePlayerState\t{broken" : line).ToArray();
            File.WriteAllLines(ProfileTestScene.SaveFile, lines);

            ProfileTestScene.Boot();

            Assert.Equal(startRings, PlayerState.Instance.Rings);
            Assert.True(CharacterUnLocks.Instance.GetIsUnlocked(CharacterDefines.Type.Sonic));
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void BuyingWithEnoughRingsPaysAndGrants()
        {
            ProfileTestScene.Boot(vendor =>
            {
                ProfileTestScene.Product(vendor, "GoldBundle", VendorProduct.ProductCategory.InGameProduct, "GoldRings", 1000, VendorProduct.ProductCost.Type.RedStarRings, 10);
                ProfileTestScene.Product(vendor, "Ticket", VendorProduct.ProductCategory.InGameProduct, "Tickets", 1, VendorProduct.ProductCost.Type.GoldRings, 50);
            });
            ProfileTestScene.Write(p => { p.AddFreeRedStarRings(2); p.AddPurchasedRedStarRings(20); p.AddRings(120); });
            PlayerState state = PlayerState.Instance;
            int rings = state.Rings, free = state.RedStarRingsFree, purchased = state.RedStarRingsPurchased, tickets = state.Tickets;
            bool paid = false;

            Vendor.Instance.AttemptPurchase("GoldBundle", 0, true, (success, writer, context) => paid = success);
            EngineHost.Step(3);
            Vendor.Instance.AttemptPurchase(new Vendor.PurchaseContext("Ticket") { Quantity = 2 }, null);
            EngineHost.Step(3);

            Assert.True(paid);
            state = PlayerState.Instance;
            Assert.Equal(rings + 1000 - 100, state.Rings);
            Assert.Equal(tickets + 2, state.Tickets);
            // Red star rings are spent from the free ones first.
            Assert.Equal(0, state.RedStarRingsFree);
            Assert.Equal(purchased - (10 - free), state.RedStarRingsPurchased);
        }

        [Fact]
        public void ClaimingInboxPrizesAwardsThemAndOpensPrizeBoxes()
        {
            ProfileTestScene.Boot(vendor =>
            {
                ProfileTestScene.Product(vendor, "MysteryBox", VendorProduct.ProductCategory.PrizeBox, "PrizeBox", 1, VendorProduct.ProductCost.Type.RedStarRings, -1);
                GameObject box = new GameObject("MysteryBox");
                box.transform.parent = GameObject.Find("PrizeBoxes").transform;
                box.AddComponent<PrizeBox>();
                ProfileTestScene.Reward(box, "RedStarRing", 5);
                ProfileTestScene.Reward(box, "GoldRing", 100);
            });
            PlayerState state = PlayerState.Instance;
            int rings = state.Rings, free = state.RedStarRingsFree;
            InboxManager.Instance.AddItem(Lorsalio.Localisation.LanguageStringIdentifier.None, Lorsalio.Localisation.LanguageStringIdentifier.None, "GoldRing", 500);
            InboxManager.Instance.AddItem(Lorsalio.Localisation.LanguageStringIdentifier.None, Lorsalio.Localisation.LanguageStringIdentifier.None, "MysteryBox", 1);
            Assert.Equal(2, InboxManager.Instance.NumItems);

            InboxManager.Instance.ClaimPrize(InboxManager.Instance.GetItem(0));
            InboxManager.Instance.ClaimPrize(InboxManager.Instance.GetItem(0));

            Assert.Equal(0, InboxManager.Instance.NumItems);
            state = PlayerState.Instance;
            Assert.Equal(rings + 600, state.Rings);
            Assert.Equal(free + 5, state.RedStarRingsFree);
            Assert.Equal(new[] { "MysteryBox", "RedStarRing", "GoldRing" }, PrizeManager.Instance.PrizeLog.Select(e => e.ProductId));
        }

        [Fact]
        public void VipDaysRaiseTheTicketCapAndGiveRevivesUntilTheyRunOut()
        {
            ProfileTestScene.Boot(vendor =>
                ProfileTestScene.Product(vendor, "VIPModePaid", VendorProduct.ProductCategory.VIP, "VIPMode", 1, VendorProduct.ProductCost.Type.RedStarRings, 0));
            int cap = TicketManager.Instance.MaxPlayerTickets;
            Assert.False(SonicDash.Vip.VipManager.Instance.IsVip);
            Assert.Equal(0, SonicDash.Vip.VipManager.Instance.CurrentVipFreeRevives);

            using (PlayerStateWriter writer = new PlayerStateWriter("Test"))
            {
                Vendor.Instance.RewardContent(new Vendor.RewardContext("VIPModePaid") { Quantity = 2 }, writer, null, "Test");
            }

            Assert.True(SonicDash.Vip.VipManager.Instance.IsVip);
            Assert.True(TicketManager.Instance.MaxPlayerTickets > cap);
            Assert.True(SonicDash.Vip.VipManager.Instance.CurrentVipFreeRevives > 0);
            Assert.InRange(SonicDash.Vip.VipManager.Instance.GetRemainingVIPTimeInSeconds(), 2 * 86400 - 60, 2 * 86400);

            HLTime.SetServerTime(System.DateTime.UtcNow.AddDays(2).AddMinutes(1));
            try
            {
                Assert.False(SonicDash.Vip.VipManager.Instance.IsVip);
                Assert.Equal(cap, TicketManager.Instance.MaxPlayerTickets);
                Assert.Equal(0, SonicDash.Vip.VipManager.Instance.CurrentVipFreeRevives);
            }
            finally
            {
                HLTime.SetServerTime(System.DateTime.UtcNow);
            }
        }

        [Fact]
        public void TicketsRefillOverTimeUpToTheCapAndCostToRefill()
        {
            ProfileTestScene.Boot(vendor =>
                ProfileTestScene.Product(vendor, "Ticket", VendorProduct.ProductCategory.InGameProduct, "Tickets", 1, VendorProduct.ProductCost.Type.RedStarRings, 3));
            TicketManager tickets = TicketManager.Instance;
            ProfileTestScene.Write(p =>
            {
                p.SetTickets(1);
                p.SetLastTicketRefresh(System.DateTime.Now.AddSeconds(-2.5 * tickets.TicketRefreshTime));
            });

            EngineHost.Step();
            Assert.Equal(3, PlayerState.Instance.Tickets);
            Assert.Equal(3 * (tickets.MaxPlayerTickets - 3), tickets.CalcRefillCost());

            ProfileTestScene.Write(p => p.SetLastTicketRefresh(System.DateTime.Now.AddSeconds(-100 * tickets.TicketRefreshTime)));
            EngineHost.Step();
            Assert.Equal(tickets.MaxPlayerTickets, PlayerState.Instance.Tickets);
            Assert.Equal(0, tickets.CalcRefillCost());
        }

        [Fact]
        public void UnlockingCharactersAdvancesAnAchievementIntoTheProfile()
        {
            ProfileTestScene.Boot();
            Achievement achievement = null;
            EngineHost.Build(() =>
            {
                GameObject manager = new GameObject("Achievements");
                manager.AddComponent<AchievementsManager>();
                GameObject entry = new GameObject("UnlockTwoCharacters");
                entry.transform.parent = manager.transform;
                achievement = entry.AddComponent<Achievement>();
                UITestScene.Set(achievement, "m_Type", Achievement.AchievementType.UnlockCharacter);
                UITestScene.Set(achievement, "m_NumericalTarget", 2);
            });
            EngineHost.Step();

            CharacterUnLocks.Instance.UnLock(CharacterDefines.Type.Tails);
            EngineHost.Step();
            Assert.Equal(50f, PlayerState.Instance.AchievementProgress["UnlockTwoCharacters"]);
            Assert.Equal(0, AchievementsManager.Instance.CalcNumAchievementsUnlocked());

            CharacterUnLocks.Instance.UnLock(CharacterDefines.Type.Amy);
            EngineHost.Step();
            Assert.True(achievement.Unlocked);
            Assert.Equal(1, AchievementsManager.Instance.GetNumAchievements());
            Assert.Same(achievement, AchievementsManager.Instance.GetAchievement(0));
            Assert.Equal(1, AchievementsManager.Instance.CalcNumAchievementsUnlocked());
        }

        [Fact]
        public void DailyBonusIsDueOnANewProfileAndClaimedIntoTheInboxOncePerDay()
        {
            HLTime.SetServerTime(System.DateTime.UtcNow);
            ProfileTestScene.Boot(ProfileTestScene.DailyBonuses);
            EngineHost.Step(2);
            ProfileTestScene.Write(p => p.SetCompletedFTUEPhases(-1));
            PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.NumberOfRuns, 1);
            DailyLoginBonusManager bonus = DailyLoginBonusManager.Instance;

            bonus.ShowDailyLoginBonusScreen();
            Assert.True(SonicDash.UI.DialogSystem.Instance.IsPageOpen(SonicDash.UI.DialogPageIdentifier.daily_login_bonus));
            Assert.Equal(DailyLoginBonusManager.ClaimStatus.unlocked_claim, bonus.GetClaimStatus(null, 1));
            bonus.ClaimBonuses();
            Assert.Equal("GoldRing", InboxManager.Instance.GetItem(0).ProductId);
            Assert.Equal(DailyLoginBonusManager.ClaimStatus.claimed, bonus.GetClaimStatus(null, 1));
            Assert.Equal(DailyLoginBonusManager.ClaimStatus.unlocked_claim, bonus.GetClaimStatus(null, 2));

            // The next day, after a restart, the second day's bonus is due.
            EngineHost.Reset();
            ProfileTestScene.ResetDialogs();
            HLTime.SetServerTime(System.DateTime.UtcNow.AddDays(1));
            try
            {
                ProfileTestScene.Boot(ProfileTestScene.DailyBonuses);
                EngineHost.Step(2);
                PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.NumberOfRuns, 1);
                DailyLoginBonusManager.Instance.ShowDailyLoginBonusScreen();
                Assert.True(SonicDash.UI.DialogSystem.Instance.IsPageOpen(SonicDash.UI.DialogPageIdentifier.daily_login_bonus));
                DailyLoginBonusManager.Instance.ClaimBonuses();
                Assert.Equal("RedStarRing", InboxManager.Instance.GetItem(1).ProductId);
            }
            finally
            {
                HLTime.SetServerTime(System.DateTime.UtcNow);
            }
        }

        [Fact]
        public void RateUsAsksOnTheLandingPageAndRemembersTheAnswer()
        {
            ProfileTestScene.Boot();
            RateUs rateUs = null;
            EngineHost.Build(() => rateUs = new GameObject("RateUs").AddComponent<RateUs>());
            ProfileTestScene.Write(p => p.SetCompletedFTUEPhases(-1));
            PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.NumberOfRuns, 3);

            // Asked after a high score, it waits for the landing page.
            rateUs.TryShowRateUsDialog(RateUs.WhenToAsk.AfterResults);
            rateUs.TryShowRateUsDialog(RateUs.WhenToAsk.AfterHighscore);
            Assert.False(SonicDash.UI.DialogSystem.Instance.IsPageOpen(SonicDash.UI.DialogPageIdentifier.rate_us));
            rateUs.TryShowRateUsDialog(RateUs.WhenToAsk.LandingPage);
            Assert.True(SonicDash.UI.DialogSystem.Instance.IsPageOpen(SonicDash.UI.DialogPageIdentifier.rate_us));

            // Later: not again this session.
            rateUs.UserRequest_RateLater();
            ProfileTestScene.ResetDialogs();
            rateUs.TryShowRateUsDialog(RateUs.WhenToAsk.LandingPage);
            Assert.False(SonicDash.UI.DialogSystem.Instance.IsPageOpen(SonicDash.UI.DialogPageIdentifier.rate_us));

            // Never: not after a restart either.
            rateUs.UserRequest_DontRate();
            EngineHost.Reset();
            ProfileTestScene.Boot();
            Assert.True(PlayerState.Instance.AppRated);
            EngineHost.Build(() => rateUs = new GameObject("RateUs").AddComponent<RateUs>());
            PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.NumberOfRuns, 3);
            rateUs.TryShowRateUsDialog(RateUs.WhenToAsk.AfterHighscore);
            rateUs.TryShowRateUsDialog(RateUs.WhenToAsk.LandingPage);
            Assert.False(SonicDash.UI.DialogSystem.Instance.IsPageOpen(SonicDash.UI.DialogPageIdentifier.rate_us));
        }

        [Fact]
        public void TargetedOfferTriggerQueuesItsDialogOnceADay()
        {
            ProfileTestScene.Boot(vendor =>
                ProfileTestScene.Product(vendor, "RSRBundle", VendorProduct.ProductCategory.RedRing, "RedStarRings", 50, VendorProduct.ProductCost.Type.GoldRings, 10));
            EngineHost.Build(() =>
            {
                GameObject offers = new GameObject("Offers");
                offers.AddComponent<SonicDash.UI.InterstitialTriggerManager>();
                SonicDash.UI.TargettedOfferManager manager = offers.AddComponent<SonicDash.UI.TargettedOfferManager>();
                UITestScene.Set(manager, "m_offers", new[] { new SonicDash.UI.TargettedOfferManager.Offer { ProductId = "RSRBundle", Discount = 20 } });
                SonicDash.UI.InterstitialTriggerController trigger = new GameObject("OfferTrigger").AddComponent<SonicDash.UI.TargettedOfferInterstitialTriggerController>();
                trigger.m_triggerType = SonicDash.UI.InterstitialTriggerController.TriggerType.OnceDaily;
                trigger.m_locationType = SonicDash.UI.InterstitialTriggerController.LocationType.AfterDailyBonus;
                trigger.m_dialogId = "offer";
                trigger.m_pageToOpen = SonicDash.UI.DialogPageIdentifier.targetted_offer;
                trigger.m_allowInFtue = true;
            });
            EngineHost.Step();

            Assert.True(SonicDash.UI.InterstitialTriggerController.TryToShowDialog("offer"));
            EngineHost.Run(0.5f);
            Assert.True(SonicDash.UI.DialogSystem.Instance.IsPageOpen(SonicDash.UI.DialogPageIdentifier.targetted_offer));
            Assert.Equal("RSRBundle", SonicDash.UI.TargettedOfferManager.Instance.CurrentOffer.ProductId);

            ProfileTestScene.ResetDialogs();
            Assert.False(SonicDash.UI.InterstitialTriggerController.TryToShowDialog("offer"));
            EngineHost.Run(0.5f);
            Assert.False(SonicDash.UI.DialogSystem.Instance.IsPageOpen(SonicDash.UI.DialogPageIdentifier.targetted_offer));
        }

        [Fact]
        public void TooFewRingsOffersTheSmallestPackThatCoversTheShortfall()
        {
            VendorProduct medium = null;
            ProfileTestScene.Boot(vendor =>
            {
                ProfileTestScene.Product(vendor, "Ticket", VendorProduct.ProductCategory.InGameProduct, "Tickets", 1, VendorProduct.ProductCost.Type.RedStarRings, 30);
                ProfileTestScene.Product(vendor, "RSRLarge", VendorProduct.ProductCategory.RedRing, "RedStarRings", 100, VendorProduct.ProductCost.Type.GoldRings, 0, true, "rsr.large");
                ProfileTestScene.Product(vendor, "RSRSmall", VendorProduct.ProductCategory.RedRing, "RedStarRings", 10, VendorProduct.ProductCost.Type.GoldRings, 0, true, "rsr.small");
                medium = ProfileTestScene.Product(vendor, "RSRMedium", VendorProduct.ProductCategory.RedRing, "RedStarRings", 40, VendorProduct.ProductCost.Type.GoldRings, 0, true, "rsr.medium");
                ProfileTestScene.Product(vendor, "RSRHuge", VendorProduct.ProductCategory.RedRing, "RedStarRings", 500, VendorProduct.ProductCost.Type.GoldRings, 0, false, "rsr.huge");
                SonicDash.UI.CurrencyShortfallDialog page = ProfileTestScene.Page<SonicDash.UI.CurrencyShortfallDialog>("currency_shortfall");
                UITestScene.Set(page, "m_productIcon", page.gameObject.AddComponent<UnityEngine.UI.Image>());
            });
            ProfileTestScene.Write(p => p.SpendRedStarRings(PlayerState.Instance.RedStarRings - 6));
            int tickets = PlayerState.Instance.Tickets;
            bool? result = null;

            Vendor.Instance.AttemptPurchase("Ticket", 0, true, (success, writer, context) => { result = success; return true; });
            EngineHost.Step(3);

            Assert.Equal(tickets, PlayerState.Instance.Tickets);
            Assert.Equal(6, PlayerState.Instance.RedStarRings);
            SonicDash.UI.CurrencyShortfallDialog dialog = Object.FindObjectOfType<SonicDash.UI.CurrencyShortfallDialog>();
            Assert.Same(dialog, SonicDash.UI.DialogSystem.Instance.CurrentPage);
            Assert.Same(medium, ProfileTestScene.Get(dialog, "m_product"));
            Assert.Null(result);
        }

        [Fact]
        public void UnpaidRealMoneyPurchaseTakesThePaymentFailedPath()
        {
            ProfileTestScene.Boot(ProfileTestScene.RealMoneyStore);
            int redRings = PlayerState.Instance.RedStarRings;
            int transactions = PlayerStateManager.Instance.PlayerStateDataTransactions.Length;
            bool? result = null;

            Vendor.Instance.AttemptPurchase("RSRPack", 0, true, (success, writer, context) => { result = success; return true; });
            EngineHost.Step(3);

            Assert.Equal(redRings, PlayerState.Instance.RedStarRings);
            Assert.Equal(transactions, PlayerStateManager.Instance.PlayerStateDataTransactions.Length);
            Assert.Same(Object.FindObjectOfType<DialogGeneralInformation>().gameObject, SonicDash.UI.DialogSystem.Instance.CurrentPage.gameObject);
            DialogGeneralInformation.DisplayProperties shown = (DialogGeneralInformation.DisplayProperties)SonicDash.UI.DialogSystem.Instance.CurrentPagePair.m_data;
            Assert.Equal(Lorsalio.Localisation.LanguageStringIdentifier.IAP_ERROR_PAYMENT_TITLE, shown.m_titleID);
            shown.m_confirmationCallback();
            Assert.False(result);
        }

        [Fact]
        public void PaidRealMoneyPurchaseGrantsAndAttachesTheTransaction()
        {
            ProfileTestScene.Boot(ProfileTestScene.RealMoneyStore);
            int purchased = PlayerState.Instance.RedStarRingsPurchased;
            bool? result = null;

            Billing.BillingService.PayNextRequest();
            Vendor.Instance.AttemptPurchase("RSRPack", 0, true, (success, writer, context) => { result = success; return true; });
            EngineHost.Step(3);

            Assert.True(result);
            Assert.Equal(purchased + 50, PlayerState.Instance.RedStarRingsPurchased);
            CTNetTypes.PlayerStateDataTransaction transaction = PlayerStateManager.Instance.PlayerStateDataTransactions.Last();
            Assert.Equal("rsr.pack", transaction.IapInfo.ProductId);
            Assert.False(string.IsNullOrEmpty(transaction.IapInfo.TransactionId));
            Assert.Equal(50, transaction.RedStarRingsPurchasedDelta);
            Assert.True(SonicDash.UI.DialogSystem.Instance.IsPageOpen(SonicDash.UI.DialogPageIdentifier.purchase_confirmed));
        }

        [Fact]
        public void BuyingACharacterUnlocksItAndItsAbilityUpgradesWithAConfirmation()
        {
            ProfileTestScene.Boot(vendor =>
            {
                ProfileTestScene.Product(vendor, "CharacterTails", VendorProduct.ProductCategory.Character, "Tails", 1, VendorProduct.ProductCost.Type.RedStarRings, 20);
                VendorProduct upgrade = ProfileTestScene.Product(vendor, "CharacterUpgrade", VendorProduct.ProductCategory.InGameProduct, "CharacterUpgrade", 1, VendorProduct.ProductCost.Type.RedStarRings, 5);
                UITestScene.Set(upgrade, "m_cost", new[] { 5, 10, 15 }.Select(c => new VendorProduct.ProductCost { m_type = VendorProduct.ProductCost.Type.RedStarRings, m_cost = c }).ToArray());
                new GameObject("Events").AddComponent<ServerDispatchEvents>();
                CharacterAbilityLevels levels = new GameObject("AbilityLevels").AddComponent<CharacterAbilityLevels>();
                UITestScene.Set(levels, "m_characterUpgradeProductIDs", "CharacterUpgrade");
                SonicDash.Gameplay.ScoreMultiplier multiplier = levels.gameObject.AddComponent<SonicDash.Gameplay.ScoreMultiplier>();
                UITestScene.Set(multiplier, "m_affectsCharacterType", CharacterDefines.Type.Tails);
                UITestScene.Set(multiplier, "m_multiplierValues", new[] { 1f, 1.5f, 2f, 2.5f });
                ProfileTestScene.Page<SonicDash.UI.Content.CharacterSelectPage>("characterselect").gameObject.AddComponent<SonicDash.UI.Content.CharacterSelectedInfo>();
            });
            SonicDash.UI.Content.CharacterSelectedInfo.Instance.SelectedCharacter(CharacterDefines.Type.Tails);
            ProfileTestScene.Write(p => p.AddPurchasedRedStarRings(40 - PlayerState.Instance.RedStarRings));
            Assert.False(CharacterUnLocks.Instance.GetIsUnlocked(CharacterDefines.Type.Tails));

            CharacterUnLocks.Instance.PurchaseCharacter(CharacterDefines.Type.Tails, true);
            EngineHost.Step(3);
            Assert.True(CharacterUnLocks.Instance.GetIsUnlocked(CharacterDefines.Type.Tails));
            Assert.Equal(20, PlayerState.Instance.RedStarRings);

            bool confirmed = false;
            CharacterAbilityLevels.Instance.UpgradeAbility(CharacterDefines.Type.Tails, CharacterDefines.Type.Tails, () => confirmed = true);
            EngineHost.Step(3);
            Assert.True(confirmed);
            Assert.Equal(1, PlayerState.Instance.GetCharacterState(CharacterDefines.Type.Tails).UpgradableLevel);
            Assert.Equal(15, PlayerState.Instance.RedStarRings);
            Assert.True(SonicDash.UI.DialogSystem.Instance.IsPageOpen(SonicDash.UI.DialogPageIdentifier.upgrade_confirm));
        }
    }
}
