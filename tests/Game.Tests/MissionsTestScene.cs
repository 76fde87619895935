using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Lorsalio.Localisation;
using SonicDash;
using SonicDash.Constants;
using SonicDash.FTUE;
using SonicDash.Inventory;
using SonicDash.Missions;
using SonicDash.Player;
using SonicDash.Player.Components;
using SonicDash.Progress;
using SonicDash.UI;
using SonicDash.UI.Content;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>
    /// The page systems, the managers a profile and the missions need, with two mission chains: chain A runs 100m
    /// in one run then 300m, chain B runs 1000m over several runs.
    /// </summary>
    public static class MissionsTestScene
    {
        public const string DistanceCriteria = "distance";
        public const string XPPrize = "XPPrize";
        public const string PrizeBox = "PrizeBox1";

        public static void Set(object target, string field, object value)
        {
            UITestScene.Set(target, field, value);
        }

        /// <summary>
        /// A singleton's Instance outlives the world it woke in: once the world is reset, the
        /// destroyed ones are forgotten so later tests don't read this scene's managers.
        /// </summary>
        public static void ForgetDestroyedSingletons()
        {
            foreach (Type type in typeof(MissionManager).Assembly.GetTypes())
            {
                Type baseType = type.BaseType;
                if (baseType == null || !baseType.IsGenericType || baseType.GetGenericTypeDefinition() != typeof(MonoSingleton<>))
                {
                    continue;
                }
                PropertyInfo instance = baseType.GetProperty("Instance");
                UnityEngine.Object current = instance.GetValue(null) as UnityEngine.Object;
                if (!ReferenceEquals(current, null) && current == null)
                {
                    instance.SetValue(null, null);
                }
            }
        }

        public static string NewSaveFolder()
        {
            return Path.Combine(Path.GetTempPath(), "missions-tests-" + Guid.NewGuid().ToString("N"));
        }

        /// <summary>
        /// Builds the scene, lets every Start and the missions' registration run, then loads the
        /// profile saved in the folder (a new profile when there is none).
        /// </summary>
        public static GameObject Build(string saveFolder, Action<GameObject> extra = null)
        {
            Application.persistentDataPath = saveFolder;
            GameObject managers = null;
            EngineHost.Build(() =>
            {
                managers = new GameObject("Managers");
                managers.AddComponent<PlayerStateManager>();
                managers.AddComponent<PlayerStats>();
                managers.AddComponent<FTUEManager>();
                managers.AddComponent<InboxManager>();
                managers.AddComponent<Team>();
                managers.AddComponent<ServerDispatchEvents>();
                UITestScene.BuildPageBase();
                AddVendor();

                MissionManager missionManager = new GameObject("MissionManager").AddComponent<MissionManager>();
                MissionCriteria distance = new MissionCriteria(DistanceCriteria);
                distance.UsePlayerStat = true;
                distance.PlayerStat = PlayerStats.Stat.DistanceRun_Run;
                distance.InfoStringId = LanguageStringIdentifier.MISSION_RUN_DISTANCE;
                Set(missionManager, "m_criteria", new MissionCriteria[] { distance });

                AddMission(0, true, true, 100);
                AddMission(1, true, false, 300);
                AddMission(0, false, false, 1000);

                if (extra != null)
                {
                    extra(managers);
                }
            });
            EngineHost.Step(2);
            HLPropertyStore.Load();
            return managers;
        }

        public static Mission AddMission(int id, bool chainA, bool inOneRun, long target)
        {
            GameObject go = new GameObject((chainA ? "A" : "B") + id);
            Mission mission = go.AddComponent<Mission>();
            mission.m_ID = id;
            mission.m_IsChainA = chainA;
            mission.m_InOneRun = inOneRun;
            Set(mission, "m_criteriaKey", DistanceCriteria);
            Set(mission, "m_target", target);
            Reward reward = go.AddComponent<Reward>();
            Set(reward, "m_productID", XPPrize);
            Set(reward, "m_rewardInteger", 50);
            return mission;
        }

        /// <summary>
        /// The vendor with the XP prize and the mission skip (10 red star rings).
        /// </summary>
        static void AddVendor()
        {
            GameObject vendor = new GameObject("Vendor");
            vendor.AddComponent<Vendor>();
            AddProduct(vendor, XPPrize, VendorProduct.ProductCategory.XP, Vendor.ProductItems.XPItemName, 1, 0);
            AddProduct(vendor, PrizeBox, VendorProduct.ProductCategory.PrizeBox, Vendor.ProductItems.PrizeBoxItemName, 1, 0);
            AddProduct(vendor, Vendor.ProductNames.SkipMission, VendorProduct.ProductCategory.GoldRing, null, 0, 10);
        }

        static void AddProduct(GameObject vendor, string id, VendorProduct.ProductCategory category, string item, int quantity, int redStarRings)
        {
            GameObject go = new GameObject(id);
            go.transform.SetParent(vendor.transform);
            VendorProduct product = go.AddComponent<VendorProduct>();
            Set(product, "m_id", id);
            Set(product, "m_productCategory", category);
            VendorProduct.ProductItem productItem = new VendorProduct.ProductItem();
            Set(productItem, "m_inventoryId", item);
            Set(productItem, "m_quantity", quantity);
            Set(product, "m_items", item != null ? new VendorProduct.ProductItem[] { productItem } : new VendorProduct.ProductItem[0]);
            VendorProduct.ProductCost cost = new VendorProduct.ProductCost();
            cost.m_type = VendorProduct.ProductCost.Type.RedStarRings;
            cost.m_cost = redStarRings;
            Set(product, "m_cost", redStarRings > 0 ? new VendorProduct.ProductCost[] { cost } : new VendorProduct.ProductCost[0]);
        }
    

        /// <summary>
        /// The ladder managers: levels at 0, 100 and 300 XP; level 1 gives a prize box and a
        /// x1.5 multiplier, and unlocks the second character. Call inside the Build extra.
        /// </summary>
        public static ProgressLadderManager AddLadder(params UnlockableFeature[] features)
        {
            GameObject go = new GameObject("Ladder");
            go.AddComponent<GlobalSettings>();
            go.AddComponent<PrizeManager>();
            go.AddComponent<XPProgressManager>();
            go.AddComponent<CharacterUnLocks>();
            go.AddComponent<CharacterInformationController>();
            FeatureUnlockManager featureUnlocks = go.AddComponent<FeatureUnlockManager>();
            Set(featureUnlocks, "m_FeatureList", new List<UnlockableFeature>(features));
            ProgressLadderManager ladder = go.AddComponent<ProgressLadderManager>();
            Set(ladder, "m_masterColours", go.AddComponent<ProgressLadderMasterColours>());

            ProgressLadderItem level1 = new ProgressLadderItem();
            level1.m_xpThreshold = 100;
            level1.m_levelRewardList.Add(new ProgressLadderReward { m_rewardType = ProgressLadderManager.RewardType.PrizeBox, m_rewardIdentifier = PrizeBox });
            level1.m_levelRewardList.Add(new ProgressLadderReward { m_rewardType = ProgressLadderManager.RewardType.MultiplierUpgrade, m_rewardQuantity = 1.5f });
            ProgressLadderItem level2 = new ProgressLadderItem();
            level2.m_xpThreshold = 200;
            Set(ladder, "m_progressLadderItemList", new List<ProgressLadderItem> { new ProgressLadderItem(), level1, level2 });

            foreach (CharacterDefines.Type character in Enum.GetValues(typeof(CharacterDefines.Type)))
            {
                GameObject info = EngineHost.CreatePrefab(character + "_info");
                TeamSwapCharacterInformation information = info.AddComponent<TeamSwapCharacterInformation>();
                information.m_character = character;
                information.m_unlocksAtLevel = character == CharacterDefines.Type.Tails ? 1 : 0;
                EngineHost.RegisterResource(character == CharacterDefines.Type.None ? "Characters/None_info"
                    : "Characters/" + CharacterDefines.GetProductName(character) + "/" + CharacterDefines.GetSceneName(character) + "_info", info);
            }
            return ladder;
        }

        /// <summary>
        /// The ladder page, built once the profile is loaded as the page system would: one row per
        /// level from a row prefab.
        /// </summary>
        public static ProgressLadder BuildLadderPage()
        {
            ProgressLadder page = null;
            EngineHost.Build(() =>
            {
                GameObject row = EngineHost.CreatePrefab("row");
                row.AddComponent<RectTransform>();
                row.AddComponent<ProgressLadderDisplayItem>();
                ProgressLadder.ProgressLadderPrefab[] prefabs = new ProgressLadder.ProgressLadderPrefab[3];
                for (int i = 0; i < prefabs.Length; i++)
                {
                    prefabs[i] = new ProgressLadder.ProgressLadderPrefab();
                    prefabs[i].m_itemType = (ProgressLadder.DisplayEntryType)(i + 1);
                    prefabs[i].m_prefab = row;
                }

                GameObject go = new GameObject("progressLadder");
                go.SetActive(false);
                page = go.AddComponent<ProgressLadder>();
                Set(page, "m_scrollContainer", new GameObject("rows").AddComponent<RectTransform>());
                Set(page, "prefabList", new List<ProgressLadder.ProgressLadderPrefab>(prefabs));
                Set(page, "m_progressTickerSound", go.AddComponent<AudioSource>());
                Set(page, "m_levelUpSound", go.AddComponent<AudioSource>());
                Set(page, "m_rewardSound", go.AddComponent<AudioSource>());
                ProgressLadderFriendsListManager friends = go.AddComponent<ProgressLadderFriendsListManager>();
                Set(friends, "m_progressLadder", page);
                go.SetActive(true);
            });
            return page;
        }
    }
}
