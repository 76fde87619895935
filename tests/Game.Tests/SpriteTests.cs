/*
 * Exercises the sprite system end to end, each test starting from EngineTest's reset engine world
 * and the game's static fields as they were first loaded. Inventory tests build a scene with
 * SpriteTestScene, equip or add sprites inside PlayerStateWriter blocks, and check slot contents,
 * counts and saved state. Effect tests compare the dash charge and fill multiplier against a
 * sprite's level. Loading tests boot the entry point against a saved property store and run the
 * sprite loader coroutines. Page tests drive the host with typed commands and check the inbox,
 * results, upgrade and slot-purchase flows, all through the shared SpriteInventory.Instance and
 * PlayerState.Instance singletons.
 */
using System;
using SonicDash;
using SonicDash.FTUE;
using SonicDash.Inventory;
using SonicDash.Sprites;
using SonicDash.SpriteBehaviour;
using SonicDash.UI;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Checks how the inventory keeps sprites, slots and saved state in step:
    /// PlayerState.SpriteSlots holds one inventory index per slot, or -1 for an empty slot.
    /// </summary>
    public class SpriteInventoryTests : EngineTest
    {
        [Fact]
        public void EquippedSpriteSurvivesSaveAndLoadAndCanBeRemoved()
        {
            SpriteTestScene.Build();
            // The cast is needed because Upgrade, SetLevel and GetLevel live on the durable
            // subtype, not on SpriteInstance.
            DurableSpriteInstance sprite = (DurableSpriteInstance)SpriteTestScene.Equip(SpriteTestScene.Durable, 1);
            // Upgrade and Save both run inside one writer scope, so the level change and the
            // inventory record go through the same PlayerStateWriter before it is disposed.
            using (PlayerStateWriter writer = new PlayerStateWriter("Test"))
            {
                sprite.Upgrade();
                SpriteInventory.Instance.Save(writer);
            }

            // Saving and then loading the property store rebuilds the inventory from stored data,
            // so slot 1 afterwards holds a new object (NotSame) that carries the same definition
            // name and level.
            HLPropertyStore.Save();
            HLPropertyStore.Load();

            SpriteInstance loaded = SpriteInventory.Instance.GetSpriteInSlot(1);
            Assert.NotSame(sprite, loaded);
            Assert.Equal(SpriteTestScene.Durable, loaded.Parent.Name);
            // One Upgrade from the equipped starting level reads back as Level2, so the level
            // survived the round trip.
            Assert.Equal(DurableSprite.Level.Level2, ((DurableSpriteInstance)loaded).GetLevel());

            using (PlayerStateWriter writer = new PlayerStateWriter("Test"))
            {
                // Remove takes an inventory index, not a slot number: the single sprite sits at
                // index 0 while it is equipped in slot 1.
                SpriteInventory.Instance.Remove(0, writer);
            }
            Assert.Equal(0, SpriteInventory.Instance.GetNumSprites());
            Assert.Null(SpriteInventory.Instance.GetSpriteInSlot(1));
        }

        /// <summary>
        /// A fresh profile has all three slots at -1, with only slot 1 unlocked; slot 0 needs a
        /// purchase, as the page test further down shows.
        /// </summary>
        [Fact]
        public void NewProfileStartsWithEmptySlotsAndOnlySlotOneUnlocked()
        {
            SpriteTestScene.Build();

            Assert.Equal(new[] { -1, -1, -1 }, PlayerState.Instance.SpriteSlots);
            Assert.False(PlayerState.Instance.GetSpriteSlotUnlocked(0));
            Assert.True(PlayerState.Instance.GetSpriteSlotUnlocked(1));
            Assert.Null(SpriteInventory.Instance.GetSpriteInSlot(1));
        }

        [Fact]
        public void SecondDurableOfAKindIsRefusedButConsumablesStack()
        {
            SpriteTestScene.Build();
            SpriteInventory inventory = SpriteInventory.Instance;
            using (PlayerStateWriter writer = new PlayerStateWriter("Test"))
            {
                // Add reports whether the sprite was accepted. A second copy of the same durable
                // returns false, while two consumables of one kind are both accepted, giving 1 + 2
                // = 3 sprites.
                Assert.True(inventory.Add(inventory.CreateSpriteInstance(SpriteTestScene.Definition(SpriteTestScene.Durable)), writer));
                Assert.False(inventory.Add(inventory.CreateSpriteInstance(SpriteTestScene.Definition(SpriteTestScene.Durable)), writer));
                Assert.True(inventory.Add(inventory.CreateSpriteInstance(SpriteTestScene.Definition(SpriteTestScene.Consumable)), writer));
                Assert.True(inventory.Add(inventory.CreateSpriteInstance(SpriteTestScene.Definition(SpriteTestScene.Consumable)), writer));
            }
            Assert.Equal(3, inventory.GetNumSprites());
            // The saved inventory state gains one entry per accepted sprite, so the refused
            // durable leaves no record.
            Assert.Equal(3, PlayerState.Instance.SpriteInventoryState.Count);
        }

        [Fact]
        public void RemovingASpriteEmptiesItsSlotAndMovesLaterSlotsDown()
        {
            SpriteTestScene.Build();
            // The consumable is added first and gets index 0; the durable becomes index 1,
            // equipped in slot 2.
            SpriteTestScene.Equip(SpriteTestScene.Consumable, 0);
            SpriteInstance durable = SpriteTestScene.Equip(SpriteTestScene.Durable, 2);

            using (PlayerStateWriter writer = new PlayerStateWriter("Test"))
            {
                SpriteInventory.Instance.Remove(0, writer);
            }

            // Removing index 0 empties slot 0, and slot 2's index drops from 1 to 0 because every
            // entry after the removed one moves down by one; the durable object itself is kept
            // (Same).
            Assert.Equal(new[] { -1, -1, 0 }, PlayerState.Instance.SpriteSlots);
            Assert.Same(durable, SpriteInventory.Instance.GetSpriteInSlot(2));
        }
    }

    /// <summary>
    /// Reads each effect's value against the equipped sprite's level.
    /// </summary>
    public class SpriteEffectTests : EngineTest
    {
        [Fact]
        public void EquippedSpriteMultipliesTheDashChargeByItsLevel()
        {
            Dashing dashing = null;
            // Build runs the callback while making the scene, so the Dashing component exists
            // alongside the managers; the lambda hands it out through the captured local.
            SpriteTestScene.Build(() => dashing = new GameObject("Dashing").AddComponent<Dashing>());
            // Baseline charge for an input of 10 with no sprite equipped; ResetState clears it so
            // the next call starts from the same point.
            float plain = dashing.IncreaseCharge(10f);
            dashing.ResetState();

            DurableSpriteInstance sprite = (DurableSpriteInstance)SpriteTestScene.Equip(SpriteTestScene.Durable, 1);
            // Equipping at the first level scales the charge by 1.5, and after one Upgrade by 2.
            // The comparisons are checked to 3 decimal places to absorb float rounding.
            Assert.Equal(plain * 1.5f, dashing.IncreaseCharge(10f), 3);

            dashing.ResetState();
            sprite.Upgrade();
            Assert.Equal(plain * 2f, dashing.IncreaseCharge(10f), 3);
        }

        [Fact]
        public void EffectValuesPastTheAuthoredLevelsKeepTheLast()
        {
            SpriteTestScene.Build();
            DurableSpriteInstance sprite = (DurableSpriteInstance)SpriteTestScene.Equip(SpriteTestScene.Durable, 1);
            // GetEquippedBehaviour returns the behaviour and, through the out parameter, the
            // equipped sprite that carries it.
            DashBarFillBehaviour fill = SpriteInventory.Instance.GetEquippedBehaviour<DashBarFillBehaviour>(out SpriteInstance found);
            Assert.Same(sprite, found);

            sprite.SetLevel(DurableSprite.Level.Level3);
            Assert.Equal(3f, fill.GetFillMultiplier(sprite, true));
            // Level9 lies past the authored values, yet it yields the same 3 as Level3: the last
            // authored value carries over.
            sprite.SetLevel(DurableSprite.Level.Level9);
            Assert.Equal(3f, fill.GetFillMultiplier(sprite));
            // No equipped sprite carries a ComboWindowBehaviour, so both the return value and the
            // out sprite are null.
            Assert.Null(SpriteInventory.Instance.GetEquippedBehaviour<ComboWindowBehaviour>(out found));
            Assert.Null(found);
        }
    }

    /// <summary>
    /// Covers the boot path that restores saved sprites and the per-run loader that takes sprites
    /// into a run.
    /// </summary>
    public class SpriteLoadingTests : EngineTest
    {
        [Fact]
        public void BootWaitsForTheDatabaseSoTheSavedSpritesComeBack()
        {
            SpriteTestScene.Build();
            SpriteTestScene.Equip(SpriteTestScene.Durable, 1);
            // Saved where a development build's boot reads its store.
            HLPropertyStore.Key = "PROPERTY_STORE_KEY";
            HLPropertyStore.ClientVersion = 1;
            HLPropertyStore.Save();
            // The save folder is kept because EngineHost.Reset follows; setting it back afterwards
            // lets the booted game read the store written just above.
            string save = Application.persistentDataPath;
            PlayerState before = PlayerState.Instance;

            EngineHost.Reset();
            Application.persistentDataPath = save;
            GameObject database = null;
            // The sprite database scene builds its object inactive, which holds the boot back at
            // the point where it needs the database.
            EngineHost.RegisterScene("s_sprites", () =>
            {
                database = SpriteTestScene.BuildDatabase();
                database.SetActive(false);
            });
            EngineHost.Build(() =>
            {
                UITestScene.BuildLanguage();
                GameObject managers = new GameObject("Managers");
                managers.AddComponent<PlayerStateManager>();
                managers.AddComponent<PlayerStats>();
                managers.AddComponent<FTUEManager>();
                managers.AddComponent<SpriteInventory>();
                new GameObject("EntryPoint").AddComponent<SonicDash.Loaders.EntryPoint>().m_entryMode = SonicDash.Loaders.EntryPoint.Mode.Boot;
            });

            // After two seconds the database exists but PlayerState is still the pre-boot object,
            // so the profile has not been reloaded while the database is inactive.
            EngineHost.Run(2f);
            Assert.NotNull(database);
            Assert.Same(before, PlayerState.Instance);

            // Activating the database lets boot continue. RunUntil steps for up to 10 seconds
            // until a sprite appears, and a new PlayerState with the durable in slot 1 shows that
            // the save was read.
            database.SetActive(true);
            Assert.True(EngineHost.RunUntil(() => SpriteInventory.Instance.GetNumSprites() > 0, 10f));
            Assert.NotSame(before, PlayerState.Instance);
            Assert.Equal(SpriteTestScene.Durable, SpriteInventory.Instance.GetSpriteInSlot(1).Parent.Name);
        }

        [Fact]
        public void RunTakesTheEquippedSpritesAndUsesUpConsumables()
        {
            SpriteLoader loader = null;
            SpriteTestScene.Build(() => loader = new GameObject("SpriteLoader").AddComponent<SpriteLoader>());
            SpriteInstance durable = SpriteTestScene.Equip(SpriteTestScene.Durable, 1);
            SpriteInstance consumable = SpriteTestScene.Equip(SpriteTestScene.Consumable, 0);

            // One Step runs the loading coroutine for this test. It takes the equipped sprites
            // into the run: the consumable leaves the inventory (count 2 to 1, slot 0 to null) and
            // stays reachable as the running sprite in slot 0.
            loader.StartCoroutine(loader.PerformSpriteLoading());
            EngineHost.Step();

            Assert.Empty(EngineHost.Exceptions);
            Assert.Equal(1, SpriteInventory.Instance.GetNumSprites());
            Assert.Null(SpriteInventory.Instance.GetSpriteInSlot(0));
            Assert.Same(durable, SpriteInventory.Instance.GetSpriteInSlot(1));
            Assert.Same(consumable, SpriteInventory.Instance.GetRunningSpriteInSlot(0));
            FreeReviveBehaviour revive = SpriteInventory.Instance.GetEquippedBehaviour<FreeReviveBehaviour>(out SpriteInstance found);
            Assert.Same(consumable, found);
            // The consumable's free revive starts at one, and one use leaves HasFreeRevive false.
            Assert.Equal(1, revive.RevivesRemaining);
            revive.UseFreeRevive();
            Assert.False(revive.HasFreeRevive());

            // The effect is switched on first so the check below shows that unloading turns it
            // off.
            consumable.SetEffectActive(true);
            loader.StartCoroutine(loader.PerformSpriteUnloading());
            EngineHost.Step();

            Assert.False(consumable.EffectActive);
            Assert.Empty(EngineHost.Exceptions);
        }
    }
}

namespace Game.Tests
{
    /// <summary>The sprite jobs played from the host's start.</summary>
    public class SpritePageTests : EngineTest
    {
        /// <summary>
        /// Opens the sprite page from the landing page through the host's typed command and waits
        /// until the sprite_select menu page is current.
        /// </summary>
        static void OpenSpritePage()
        {
            HostTests.Type("press SpriteSlot1 OpenPage");
            Assert.True(HostTests.WaitFor(() => HostTests.MenuShows(SonicDash.UI.MenuPageIdentifier.sprite_select)));
        }

        [Fact]
        public void AFreeDropComesDueIsClaimedInTheInboxAndItsDoneButtonEquipsItOnTheSpritePage()
        {
            // StartOnLanding starts the host on its landing page; the first free drop is then more
            // than 7 hours away and the inbox is empty.
            SpriteTestScene.StartOnLanding();
            TimeSpan wait = SpriteDropManager.Instance.GetTimeUntilNextSpriteDrop();
            Assert.True(wait > TimeSpan.FromHours(7));
            Assert.Equal(0, InboxManager.Instance.NumItems);

            // Cutting the timer by exactly the remaining wait makes the drop due, and one host
            // step puts it in the inbox as the sprite-drop product and restarts the timer at over
            // 7 hours.
            SpriteDropManager.Instance.DecreaseSpriteDropTime(wait);
            Host.Program.Step(1);
            Assert.Equal(Vendor.ProductNames.SpriteDropProductName, InboxManager.Instance.GetItem(0).ProductId);
            Assert.True(SpriteDropManager.Instance.GetTimeUntilNextSpriteDrop() > TimeSpan.FromHours(7));

            // Claiming adds the won sprite at inventory index 0, which the drop dialog also holds
            // as SpriteWon; Done then equips it in slot 1 and the claimed item leaves the inbox.
            SpriteTestScene.ClaimSpriteInTheInbox();
            Assert.Equal(1, SpriteInventory.Instance.GetNumSprites());
            Assert.Same(SpriteInventory.Instance.GetSprite(0), SonicDash.UI.SpriteDropDialog.SpriteWon);
            SpriteTestScene.DoneOnTheDropDialog();

            Assert.Same(SpriteInventory.Instance.GetSprite(0), SpriteInventory.Instance.GetSpriteInSlot(1));
            Assert.Equal(0, InboxManager.Instance.NumItems);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void AnEquippedSpritesEffectShowsInTheNextRunsResults()
        {
            SpriteTestScene.StartOnLanding();
            // Puts a specific-sprite product straight into the inbox so the claim below yields the
            // host's ring sprite.
            InboxManager.Instance.AddItem(Lorsalio.Localisation.LanguageStringIdentifier.LABEL_MISSION_COMPLETE, Lorsalio.Localisation.LanguageStringIdentifier.None, Vendor.ProductNames.SpecificSpriteProductName, 2);
            SpriteTestScene.ClaimSpriteInTheInbox();
            SpriteTestScene.DoneOnTheDropDialog();
            Assert.Equal(Host.Scenes.RingSprite, SpriteInventory.Instance.GetSpriteInSlot(1).Parent.Name);
            // Two backs return through the inbox page to landing, where the run is started.
            HostTests.Type("back");
            Assert.True(HostTests.WaitFor(() => HostTests.MenuShows(SonicDash.UI.MenuPageIdentifier.inbox)));
            HostTests.Type("back");
            Assert.True(HostTests.WaitFor(() => HostTests.MenuShows(SonicDash.UI.MenuPageIdentifier.landing)));

            HostTests.Type("press landing StartGame");
            Assert.True(HostTests.WaitFor(() => GameFlow.Instance.RunInProgress));
            // Swiping up in the run leads to the revive dialog; declining it ends the run.
            HostTests.Type("swipe up");
            Assert.True(HostTests.WaitFor(() => HostTests.DialogShows(SonicDash.UI.DialogPageIdentifier.revive)));
            HostTests.Type("press revive DontRevive");
            // The day's offer, asked for on the landing page, shows before the results.
            Assert.True(HostTests.WaitFor(() => HostTests.DialogShows(SonicDash.UI.DialogPageIdentifier.targetted_offer)));
            HostTests.Type("press targetted_offer OnCancelButtonPressed");
            Assert.True(HostTests.WaitFor(() => MenuSystem.Instance.CurrentPage is SonicDash.UI.Content.ResultsPage));

            SonicDash.UI.Content.ResultsPage results = (SonicDash.UI.Content.ResultsPage)MenuSystem.Instance.CurrentPage;
            // The results page reports the ring sprite's effect, at a value of 2, and no
            // multiplier sprite.
            Assert.True(results.IsRingsSpriteUsed);
            Assert.Equal(2f, results.SpriteRingsValue);
            Assert.False(results.IsMultiplierSpriteUsed);
        }

        [Fact]
        public void UpgradingOnTheSpritePageShowsTheNewLevelAndTheSecondEvolvesTheSprite()
        {
            SpriteTestScene.StartOnLanding();
            DurableSpriteInstance sprite = (DurableSpriteInstance)SpriteTestScene.Equip(SpriteTestScene.Durable, 1);
            // 15 rings pay for both upgrades: the first costs 5 (15 to 10) and shows level 2
            // without counting an evolution.
            ProfileTestScene.Write(state => state.AddRings(15));
            OpenSpritePage();
            HostTests.Type("press Slot1 SelectSlot 1");

            HostTests.Type("press sprite_select UpgradeSelectedSprite");
            Assert.True(HostTests.WaitFor(() => HostTests.DialogShows(SonicDash.UI.DialogPageIdentifier.sprite_evolve_results)));
            Assert.Equal("2", DialogSystem.Instance.CurrentPage.transform.Find("Level").GetComponent<UnityEngine.UI.Text>().text);
            Assert.Equal(10, PlayerState.Instance.Rings);
            Assert.Equal(0, PlayerStats.Instance.GetStat(PlayerStats.Stat.SpritesEvolved_TotalProfile));
            HostTests.Type("press sprite_evolve_results ClosePage");
            Assert.True(HostTests.WaitFor(() => DialogSystem.Instance.Empty && HostTests.MenuShows(SonicDash.UI.MenuPageIdentifier.sprite_select)));

            HostTests.Type("press sprite_select UpgradeSelectedSprite");
            Assert.True(HostTests.WaitFor(() => HostTests.DialogShows(SonicDash.UI.DialogPageIdentifier.sprite_evolve_results)));
            // The second upgrade costs the remaining 10 (10 to 0), evolves the sprite, bumps the
            // profile's evolved count to 1, and stores 2 as the first inventory entry's packed
            // data.
            Assert.True(sprite.EvolvedLastLevel());
            Assert.Equal(1, PlayerStats.Instance.GetStat(PlayerStats.Stat.SpritesEvolved_TotalProfile));
            Assert.Equal(0, PlayerState.Instance.Rings);
            Assert.Equal(2, PlayerState.Instance.SpriteInventoryState[0].PackedData);
        }

        [Fact]
        public void ALockedSlotOffersItsPurchaseWhichUnlocksItAndTheNextCostsMore()
        {
            SpriteTestScene.StartOnLanding();
            OpenSpritePage();
            // Slot 0's Locked child is active while only one slot is unlocked.
            GameObject locked = GameObject.Find("Slot0").transform.Find("Locked").gameObject;
            Assert.True(locked.activeSelf);
            Assert.Equal(1, SpriteInventory.Instance.NumUnlockedSlots);

            HostTests.Type("press Slot0 SelectSlot 0");
            Assert.True(HostTests.WaitFor(() => HostTests.DialogShows(SonicDash.UI.DialogPageIdentifier.sprite_slot)));
            // The first slot costs 5; buying it leaves the red star rings at 0, raises the
            // unlocked count to 2 and hides the lock.
            Assert.Equal("5", DialogSystem.Instance.CurrentPage.transform.Find("Price").GetComponent<UnityEngine.UI.Text>().text);
            HostTests.Type("press sprite_slot PurchaseButtonClicked");

            Assert.True(HostTests.WaitFor(() => PlayerState.Instance.GetSpriteSlotUnlocked(0) && DialogSystem.Instance.Empty));
            Assert.Equal(0, PlayerState.Instance.RedStarRings);
            Assert.Equal(2, SpriteInventory.Instance.NumUnlockedSlots);
            Assert.False(locked.activeSelf);
            HostTests.Type("press Slot2 SelectSlot 2");
            Assert.True(HostTests.WaitFor(() => HostTests.DialogShows(SonicDash.UI.DialogPageIdentifier.sprite_slot)));
            // The next locked slot, slot 2, is priced at 10.
            Assert.Equal("10", DialogSystem.Instance.CurrentPage.transform.Find("Price").GetComponent<UnityEngine.UI.Text>().text);
        }
    }
}
