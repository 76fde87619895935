using System;
using System.IO;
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
    /// The managers a profile needs, a vendor, the host's sprite database (a durable dash sprite:
    /// dash bar fill x1.5, x2, x2.5, x3 by level; a consumable: one free revive) and a new profile.
    /// </summary>
    public static class SpriteTestScene
    {
        public const string Durable = Host.Scenes.DashSprite;
        public const string Consumable = Host.Scenes.ReviveSprite;

        public static GameObject Managers { get; private set; }
        public static GameObject Vendor { get; private set; }

        public static void Build(Action extra = null, bool loadProfile = true)
        {
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "sprite-tests-" + Guid.NewGuid().ToString("N"));
            EngineHost.Build(() =>
            {
                Managers = new GameObject("Managers");
                Managers.AddComponent<PlayerStateManager>();
                Managers.AddComponent<PlayerStats>();
                Managers.AddComponent<FTUEManager>();
                Managers.AddComponent<SpriteInventory>();
                Managers.AddComponent<PrizeManager>();
                Managers.AddComponent<InboxManager>();
                Managers.AddComponent<SonicDash.Analytics.Telemetry>();
                Managers.AddComponent<CharacterAbilityLevels>();
                Managers.AddComponent<ServerDispatchEvents>();
                Managers.AddComponent<SonicDash.UI.MenuBloomTransition>();
                Managers.AddComponent<AndroidBackButtonManager>();
                UITestScene.BuildLanguage();
                Vendor = new GameObject("Vendor");
                Vendor.AddComponent<Vendor>();
                BuildDatabase();
                if (extra != null)
                {
                    extra();
                }
            });
            EngineHost.Step();
            if (loadProfile)
            {
                HLPropertyStore.Load();
            }
        }

        public static GameObject BuildDatabase()
        {
            GameObject database = new GameObject("SpriteDatabase");
            database.AddComponent<SpriteDatabase>();
            Host.Scenes.SpriteDatabaseContent(database);
            return database;
        }

        public static SpriteDefinition Definition(string name)
        {
            return SpriteDatabase.Instance.GetSprite(new SpriteDefinition(name == Consumable ? SonicDash.Constants.SpriteDefines.SpriteType.Consumable : SonicDash.Constants.SpriteDefines.SpriteType.Durable, name)).Definition;
        }

        /// <summary>Adds a sprite of this name to the inventory and equips it in an unlocked slot.</summary>
        public static SpriteInstance Equip(string name, int slot)
        {
            SpriteInstance sprite = SpriteInventory.Instance.CreateSpriteInstance(Definition(name));
            using (PlayerStateWriter writer = new PlayerStateWriter("Test"))
            {
                SpriteInventory.Instance.Add(sprite, writer);
                writer.PlayerState.SetSpriteSlotUnlocked(slot, true);
                int[] slots = (int[])PlayerState.Instance.SpriteSlots.Clone();
                slots[slot] = SpriteInventory.Instance.GetNumSprites() - 1;
                SpriteInventory.Instance.SetSpriteSlots(slots, writer);
            }
            return sprite;
        }

        /// <summary>A new player on the landing page of the host's start, past the tutorials.</summary>
        public static string StartOnLanding()
        {
            string folder = HostTests.NewSaveFolder();
            HostTests.StartNewPlayer(folder);
            HostTests.GoToLanding();
            FTUEManager.Instance.SkipFTUETutorials();
            return folder;
        }

        /// <summary>
        /// Claims the first inbox message on the inbox page and waits for the sprite it won. The
        /// inbox tells a player not yet logged in that there is no connection, so the login comes
        /// first.
        /// </summary>
        public static void ClaimSpriteInTheInbox()
        {
            Assert.True(ServerTestScene.WaitFor(ServerDispatch.IsServerOnline));
            HostTests.Type("press Inbox OpenPage");
            Assert.True(HostTests.WaitFor(() => HostTests.MenuShows(SonicDash.UI.MenuPageIdentifier.inbox)));
            HostTests.Type("press inbox ClaimPrize");
            Assert.True(HostTests.WaitFor(() => HostTests.DialogShows(SonicDash.UI.DialogPageIdentifier.sprite_drop_dialog)));
        }

        /// <summary>
        /// Done on the drop dialog, which leads to the sprite page; the first drop done also asks
        /// for the drop's notifications, which the player declines.
        /// </summary>
        public static void DoneOnTheDropDialog()
        {
            HostTests.Type("press sprite_drop_dialog OnDoneButton");
            Assert.True(HostTests.WaitFor(() => HostTests.MenuShows(SonicDash.UI.MenuPageIdentifier.sprite_select) && HostTests.DialogShows(SonicDash.UI.DialogPageIdentifier.general_information)));
            HostTests.Type("press general_information Decline");
            Assert.True(HostTests.WaitFor(() => DialogSystem.Instance.Empty));
        }
    }
}
