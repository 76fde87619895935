using System;
using System.Collections.Generic;
using System.Reflection;
using Lorsalio.Localisation;
using SonicDash;
using SonicDash.FTUE;
using SonicDash.Inventory;
using SonicDash.Missions;
using SonicDash.Progress;
using SonicDash.UI;
using SonicDash.UI.Content;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The missions (the tutorial's first mission and the two chains), the mission pages, the XP
    /// ladder with its rewards and unlockable features, and the tutorial's phases and overlays.
    /// </summary>
    public static partial class Scenes
    {
        public const string DistanceCriteria = "RunDistance";
        public const string RingsCriteria = "RunRings";
        public const string JumpsCriteria = "RunJumps";
        public const string ScoreCriteria = "RunScore";

        /// <summary>
        /// The missions under the missions scene's manager, and the criteria they count. The
        /// tutorial's one mission is 50m in its run (red star rings); chain A runs 100m in a run,
        /// collects 20 rings and jumps 3 times in a run (the score sprite); chain B runs 300m in
        /// all (the rings sprite) and scores 500 in a run. The others pay XP.
        /// </summary>
        public static List<MissionCriteria> MissionChains(GameObject missions)
        {
            List<MissionCriteria> criteria = new List<MissionCriteria>
            {
                Criteria(DistanceCriteria, MissionCriteria.CriteriaType.CriteriaDistance, LanguageStringIdentifier.MISSION_RUN_DISTANCE, PlayerStats.Stat.DistanceRun_Run),
                Criteria(RingsCriteria, MissionCriteria.CriteriaType.CriteriaCollectRings, LanguageStringIdentifier.MISSION_COLLECT_RINGS, PlayerStats.Stat.RingsCollected_Run),
                Criteria(JumpsCriteria, MissionCriteria.CriteriaType.CriteriaJump, LanguageStringIdentifier.MISSION_JUMPING_SINGLE_RUN, PlayerStats.Stat.JumpedInTheAir_Run),
                Criteria(ScoreCriteria, MissionCriteria.CriteriaType.CriteriaScore, LanguageStringIdentifier.MISSION_SCORE_POINTS_SINGLE_RUN, null),
            };
            Mission(missions, 0, true, true, DistanceCriteria, 50, Vendor.ProductNames.RedStarRingProductName, 10).m_IsFTUEMission = true;
            Mission(missions, 0, true, true, DistanceCriteria, 100, "XP", 100);
            Mission(missions, 1, true, false, RingsCriteria, 20, "XP", 150);
            Mission(missions, 2, true, true, JumpsCriteria, 3, Vendor.ProductNames.SpecificSpriteProductName, 3);
            Mission(missions, 0, false, false, DistanceCriteria, 300, Vendor.ProductNames.SpecificSpriteProductName, 2);
            Mission(missions, 1, false, true, ScoreCriteria, 500, "XP", 300);
            return criteria;
        }

        /// <summary>A criterion read from a player stat, or (with no stat) from its type.</summary>
        static MissionCriteria Criteria(string key, MissionCriteria.CriteriaType type, LanguageStringIdentifier info, PlayerStats.Stat? stat)
        {
            MissionCriteria criteria = new MissionCriteria(key);
            criteria.Type = type;
            criteria.InfoStringId = info;
            criteria.UsePlayerStat = stat.HasValue;
            if (stat.HasValue)
            {
                criteria.PlayerStat = stat.Value;
            }
            return criteria;
        }

        static Mission Mission(GameObject parent, int id, bool chainA, bool inOneRun, string criteria, long target, string prize, int quantity)
        {
            GameObject go = Child(parent, (chainA ? "A" : "B") + id);
            Mission mission = go.AddComponent<Mission>();
            mission.m_ID = id;
            mission.m_IsChainA = chainA;
            mission.m_InOneRun = inOneRun;
            Set(mission, "m_criteriaKey", criteria);
            Set(mission, "m_target", target);
            Reward reward = go.AddComponent<Reward>();
            Set(reward, "m_productID", prize);
            Set(reward, "m_rewardInteger", quantity);
            return mission;
        }

        /// <summary>
        /// The XP ladder: ten levels, the first at 100 XP and each needing 100 more than the last.
        /// Level 2 pays a prize box with a sprite drop and unlocks the sprites, level 3 pays the
        /// store's bronze box and unlocks the events; from level 4 each level raises the score
        /// multiplier.
        /// </summary>
        public static List<ProgressLadderItem> Ladder()
        {
            List<ProgressLadderItem> items = new List<ProgressLadderItem>();
            for (int level = 0; level < 10; level++)
            {
                ProgressLadderItem item = new ProgressLadderItem { m_xpThreshold = level * 100 };
                if (level >= 3)
                {
                    item.m_levelRewardList.Add(new ProgressLadderReward { m_rewardType = ProgressLadderManager.RewardType.MultiplierUpgrade, m_rewardQuantity = 1f + 0.1f * (level - 2) });
                }
                items.Add(item);
            }
            items[1].m_levelRewardList.Add(new ProgressLadderReward { m_rewardType = ProgressLadderManager.RewardType.PrizeBox, m_rewardIdentifier = SpriteBox });
            items[2].m_levelRewardList.Add(new ProgressLadderReward { m_rewardType = ProgressLadderManager.RewardType.PrizeBox, m_rewardIdentifier = "BronzeBox" });
            return items;
        }

        /// <summary>The features the ladder unlocks: the sprites at level 2, the events at level 3.</summary>
        public static List<UnlockableFeature> Features()
        {
            return new List<UnlockableFeature>
            {
                new UnlockableFeature { m_name = "Sprites", m_unlockLevel = 1, m_FTUEPhaseToTrigger = FTUEManager.Phase.FTUE_Sprite_Get_First_Drop, m_localisationId = LanguageStringIdentifier.FEATURE_UNLOCK_SPRITES, m_showMeTargetPage = MenuPageIdentifier.sprite_select },
                new UnlockableFeature { m_name = "Events", m_unlockLevel = 2, m_FTUEPhaseToTrigger = FTUEManager.Phase.FTUE_Events, m_localisationId = LanguageStringIdentifier.FEATURE_UNLOCK_EVENTS, m_showMeTargetPage = MenuPageIdentifier.events },
            };
        }

        /// <summary>
        /// The tutorial's phases: a new player starts on the gameplay tutorial; its end starts the
        /// first prize, then the character purchase, then a run with the second character and the
        /// junction tutorial. The sprites (unlocked on the ladder) go from the first drop to
        /// equipping it, a run with it and the second drop.
        /// </summary>
        public static void Tutorial(Component ftue)
        {
            Set(ftue, "m_intialActiveFTUEPhases", (int)(FTUEManager.Phase.FTUE_Start | FTUEManager.Phase.Tutorial_Gameplay));
            FTUEManager.Phase[][] sequences =
            {
                new[] { FTUEManager.Phase.Tutorial_Gameplay, FTUEManager.Phase.FTUE_Inbox_First_Prize },
                new[] { FTUEManager.Phase.FTUE_Inbox_First_Prize, FTUEManager.Phase.FTUE_Character_Purchase },
                new[] { FTUEManager.Phase.FTUE_Character_Purchase, FTUEManager.Phase.FTUE_Run_With_Second_Character | FTUEManager.Phase.Tutorial_Junction },
                new[] { FTUEManager.Phase.FTUE_Sprite_Get_First_Drop, FTUEManager.Phase.FTUE_Sprite_Equip_First_sprite },
                new[] { FTUEManager.Phase.FTUE_Sprite_Equip_First_sprite, FTUEManager.Phase.FTUE_Run_With_Sprite },
                new[] { FTUEManager.Phase.FTUE_Run_With_Sprite, FTUEManager.Phase.FTUE_Sprite_Get_Second_Drop },
            };
            Type stepType = typeof(FTUEManager).GetNestedType("PhaseSequenceStep", BindingFlags.NonPublic);
            Array steps = Array.CreateInstance(stepType, sequences.Length);
            for (int i = 0; i < sequences.Length; i++)
            {
                object step = Activator.CreateInstance(stepType);
                Set(step, "m_completedPhase", sequences[i][0]);
                Set(step, "m_phasesToActivate", (int)sequences[i][1]);
                steps.SetValue(step, i);
            }
            Set(ftue, "m_phaseSequences", steps);
        }

        /// <summary>A mission row: its texts, progress, prize, complete marker and skip button.</summary>
        public static MissionBox MissionRow(GameObject parent, string name, bool chainA)
        {
            GameObject go = Child(parent, name);
            MissionBox box = go.AddComponent<MissionBox>();
            Set(box, "m_isChainA", chainA);
            Set(box, "m_description", Text(go, "Description"));
            Set(box, "m_progressBar", Child(go, "Progress bar").AddComponent<Image>());
            Set(box, "m_progressText", Text(go, "Progress"));
            Set(box, "m_completeMarker", Child(go, "Complete"));
            Set(box, "m_prizeImage", Child(go, "Prize image").AddComponent<Image>());
            Set(box, "m_prizeText", Text(go, "Prize"));
            return box;
        }

        static void MissionPages()
        {
            Page("mission_prize", PageType.Menu, "MenuPage", page =>
            {
                GuiPage menu = (GuiPage)Get(page, "MenuPage");
                foreach (bool chainA in new[] { true, false })
                {
                    MissionBox box = MissionRow(page, chainA ? "MissionA" : "MissionB", chainA);
                    menu.m_onShow.AddPersistentListener(box, "Refresh", false);
                    Button(box.gameObject, "Next", box, "ShowNextMission");
                    // Leaving the page moves a finished chain on, whether or not Next was pressed.
                    menu.m_onHide.AddPersistentListener(box, "ShowNextMission");
                }
                OpenPage(page, "Continue", MenuPageIdentifier.landing);
            });

            // Shown as a run starts and when a mission completes in it; it goes after 3 seconds.
            Page("ingame_mission", PageType.Overlay, "OverlayPage", page =>
            {
                GuiPage overlay = (GuiPage)Get(page, "OverlayPage");
                foreach (bool chainA in new[] { true, false })
                {
                    overlay.m_onShow.AddPersistentListener(MissionRow(page, chainA ? "MissionA" : "MissionB", chainA), "Refresh", false);
                }
                DelayedUnityEvent hide = page.AddComponent<DelayedUnityEvent>();
                Set(hide, "m_delayTime", 3f);
                ((UnityEngine.Events.UnityEvent)Field(hide, "m_event")).AddPersistentListener(overlay, "Close");
                overlay.m_onShowComplete.AddPersistentListener(hide, "Trigger");
            });

            EngineHost.RegisterScene(GuiList.IdentifierToSceneName("progressLadder", PageType.Menu), () => LadderScene());

            Page("level_up_interstitial", PageType.Dialog, "DialogPage", page =>
            {
                // The content wakes with each show and takes the next reward to show.
                GameObject content = Child(page, "Content");
                content.SetActive(false);
                Component dialog = content.AddComponent(TypeOf("LevelUpInterstitialDialog"));
                foreach (string template in new[] { "characterTemplate", "spriteTemplate", "eventTemplate", "prizeboxTemplate", "multiplierTemplate", "comboTemplate" })
                {
                    Set(dialog, template, Child(content, template));
                }
                foreach (string text in new[] { "levelText", "characterName", "mainTextForCharacters", "secondTextForCharacters", "prizeTypeText", "multiplierText", "prizeTypeComboText", "multiplierComboText" })
                {
                    Set(dialog, text, Text(content, text));
                }
                foreach (string image in new[] { "imageForCharacters", "prizeTypeImage", "prizeTypeComboImage" })
                {
                    Set(dialog, image, Child(content, image).AddComponent<Image>());
                }
                Button ok = Button(content, "OK", page.AddComponent<CloseDialogPage>(), "ClosePage");
                Text(ok.gameObject, "Label").gameObject.AddComponent<HLLocalisedString>();
                Set(dialog, "okButton", ok);
                Set(dialog, "interstitialActionTrigger", content.AddComponent<LevelUpInterstitialDialogLinker>());
                ((GuiPage)Get(page, "DialogPage")).m_objectsToActivate.Add(content);
            });

            foreach (string overlay in new[] { "ftue_text_box", "ftue_dash_bar", "ftue_enerbeam", "gesture_left", "gesture_right", "gesture_up", "gesture_down", "gesture_taps", "gesture_success" })
            {
                Page(overlay, PageType.Overlay, "OverlayPage", null);
            }
        }

        /// <summary>
        /// The ladder's scene: the friends' markers (awake before the page shows) and the page, with
        /// one row per level from the row prefabs and the fill that plays from the XP last seen
        /// when the page shows.
        /// </summary>
        public static ProgressLadder LadderScene()
        {
            GameObject friends = Object("Ladder friends");
            LadderFriends(friends, null);
            GameObject page = Object("progressLadder", "MenuPage");
            GuiPage menu = page.GetComponent<GuiPage>();
            menu.Identifier = "progressLadder";
            page.SetActive(false);
            GameObject row = EngineHost.CreatePrefab("Ladder row");
            row.AddComponent<RectTransform>();
            ProgressLadderDisplayItem display = row.AddComponent<ProgressLadderDisplayItem>();
            Set(display, "m_levelText", Text(row, "Level"));
            Set(display, "m_progressFill", Child(row, "Fill").AddComponent<Image>());
            Set(display, "m_rewardTexts", new[] { Text(row, "Reward 1"), Text(row, "Reward 2") });
            Set(display, "m_friendsContainer", Child(row, "Friends"));
            List<ProgressLadder.ProgressLadderPrefab> prefabs = new List<ProgressLadder.ProgressLadderPrefab>();
            foreach (ProgressLadder.DisplayEntryType type in new[] { ProgressLadder.DisplayEntryType.First, ProgressLadder.DisplayEntryType.ItemDisplay, ProgressLadder.DisplayEntryType.End })
            {
                prefabs.Add(new ProgressLadder.ProgressLadderPrefab { m_itemType = type, m_prefab = row });
            }

            ProgressLadder ladder = page.AddComponent<ProgressLadder>();
            // Its rows show in the levels' area (pinned at its top, as a scroll view's content is),
            // as the game's visibility pass turns on those in view.
            RectTransform levels = Child(page, "Levels").AddComponent<RectTransform>();
            levels.pivot = new Vector2(0.5f, 1f);
            Set(ladder, "m_scrollContainer", levels);
            Set(ladder, "m_clipArea", levels);
            Set(ladder, "m_allowOptimisation", true);
            Set(ladder, "prefabList", prefabs);
            Set(ladder, "m_progressTickerSound", page.AddComponent<AudioSource>());
            Set(ladder, "m_levelUpSound", Child(page, "Level up sound").AddComponent<AudioSource>());
            Set(ladder, "m_rewardSound", Child(page, "Reward sound").AddComponent<AudioSource>());

            Set(Get(friends, "ProgressLadderFriendsListManager"), "m_progressLadder", ladder);

            menu.m_onShow.AddPersistentListener(ladder, "PageEnter");
            menu.m_onHide.AddPersistentListener(ladder, "PageExit");
            menu.m_onHide.AddPersistentListener(ladder, "ProgressLadderExiting");
            Button(page, "Back", page.AddComponent<OpenPreviousMenuPage>(), "OpenPage");
            page.SetActive(true);
            return ladder;
        }

        static object Field(object target, string field)
        {
            return target.GetType().GetField(field, AllFields).GetValue(target);
        }
    }
}
