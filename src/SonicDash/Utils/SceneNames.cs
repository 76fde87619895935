/*
 * Holds scene names as string constants, each value spelled exactly like its identifier, including
 * mixed case such as s_menu_Events_Info and s_dialog_won_VIP, so the constant can be passed
 * wherever a scene is loaded by name. EditorLoader loads s_tracks this way.
 */
namespace SonicDash.Utils
{
	/// <summary>
	/// Near-identical names such as s_dialog_purchase_confirmed and s_dialog_purchaseconfirmation,
	/// s_dialog_tickets and s_dialog_ticketsconfirm, or s_menu_landing and s_menu_landing_TEMP are
	/// separate constants with separate values, so renaming or merging one changes which scene is
	/// loaded. None of these names starts with EditorLoader.EditorSceneNameStart.
	/// </summary>
	public class SceneNames
	{
		public const string s_boot = "s_boot";

		public const string s_common = "s_common";

		public const string s_daily_login_bonuses = "s_daily_login_bonuses";

		public const string s_dialog_account_changed = "s_dialog_account_changed";

		public const string s_dialog_account_found = "s_dialog_account_found";

		public const string s_dialog_ad_dismiss = "s_dialog_ad_dismiss";

		public const string s_dialog_age_gate = "s_dialog_age_gate";

		public const string s_dialog_bundle_upsell = "s_dialog_bundle_upsell";

		public const string s_dialog_change_name = "s_dialog_change_name";

		public const string s_dialog_character_locked_info = "s_dialog_character_locked_info";

		public const string s_dialog_character_select_info = "s_dialog_character_select_info";

		public const string s_dialog_character_unpurchased = "s_dialog_character_unpurchased";

		public const string s_dialog_cloud_conflict = "s_dialog_cloud_conflict";

		public const string s_dialog_currency_shortfall = "s_dialog_currency_shortfall";

		public const string s_dialog_daily_login_bonus = "s_dialog_daily_login_bonus";

		public const string s_dialog_download_content = "s_dialog_download_content";

		public const string s_dialog_event_advert = "s_dialog_event_advert";

		public const string s_dialog_event_enter = "s_dialog_event_enter";

		public const string s_dialog_event_teaser = "s_dialog_event_teaser";

		public const string s_dialog_facebook_login_advert = "s_dialog_facebook_login_advert";

		public const string s_dialog_facebook_login_confirm = "s_dialog_facebook_login_confirm";

		public const string s_dialog_friend_info = "s_dialog_friend_info";

		public const string s_dialog_general_information = "s_dialog_general_information";

		public const string s_dialog_inbox_levelup = "s_dialog_inbox_levelup";

		public const string s_dialog_inbox_message = "s_dialog_inbox_message";

		public const string s_dialog_league_ranking = "s_dialog_league_ranking";

		public const string s_dialog_level_up_interstitial = "s_dialog_level_up_interstitial";

		public const string s_dialog_new_features = "s_dialog_new_features";

		public const string s_dialog_one_time_only = "s_dialog_one_time_only";

		public const string s_dialog_player_code = "s_dialog_player_code";

		public const string s_dialog_purchase_confirmed = "s_dialog_purchase_confirmed";

		public const string s_dialog_purchaseconfirmation = "s_dialog_purchaseconfirmation";

		public const string s_dialog_rate_us = "s_dialog_rate_us";

		public const string s_dialog_revive = "s_dialog_revive";

		public const string s_dialog_share = "s_dialog_share";

		public const string s_dialog_sprite_drop_dialog = "s_dialog_sprite_drop_dialog";

		public const string s_dialog_sprite_evolve_results = "s_dialog_sprite_evolve_results";

		public const string s_dialog_sprite_inventory_popups = "s_dialog_sprite_inventory_popups";

		public const string s_dialog_sprite_slot = "s_dialog_sprite_slot";

		public const string s_dialog_targetted_offer = "s_dialog_targetted_offer";

		public const string s_dialog_tickets = "s_dialog_tickets";

		public const string s_dialog_ticketsconfirm = "s_dialog_ticketsconfirm";

		public const string s_dialog_timed_offers = "s_dialog_timed_offers";

		public const string s_dialog_update_game = "s_dialog_update_game";

		public const string s_dialog_upgrade_confirm = "s_dialog_upgrade_confirm";

		public const string s_dialog_vip_main = "s_dialog_vip_main";

		public const string s_dialog_won_VIP = "s_dialog_won_VIP";

		public const string s_eggmanBoss = "s_eggmanBoss";

		public const string s_game = "s_game";

		public const string s_gui = "s_gui";

		public const string s_menu_achievements = "s_menu_achievements";

		public const string s_menu_additional_licenses = "s_menu_additional_licenses";

		public const string s_menu_characterselect = "s_menu_characterselect";

		public const string s_menu_credits = "s_menu_credits";

		public const string s_menu_debug = "s_menu_debug";

		public const string s_menu_debug_abilities = "s_menu_debug_abilities";

		public const string s_menu_debug_popups = "s_menu_debug_popups";

		public const string s_menu_events = "s_menu_events";

		public const string s_menu_Events_Info = "s_menu_Events_Info";

		public const string s_menu_inbox = "s_menu_inbox";

		public const string s_menu_landing = "s_menu_landing";

		public const string s_menu_landing_TEMP = "s_menu_landing_TEMP";

		public const string s_menu_leaderboards = "s_menu_leaderboards";

		public const string s_menu_mission_prize = "s_menu_mission_prize";

		public const string s_menu_moregames = "s_menu_moregames";

		public const string s_menu_pause = "s_menu_pause";

		public const string s_menu_progressLadder = "s_menu_progressLadder";

		public const string s_menu_results = "s_menu_results";

		public const string s_menu_ringstore = "s_menu_ringstore";

		public const string s_menu_settings = "s_menu_settings";

		public const string s_menu_splash = "s_menu_splash";

		public const string s_menu_sprite_drop = "s_menu_sprite_drop";

		public const string s_menu_sprite_select = "s_menu_sprite_select";

		public const string s_menu_spritestore = "s_menu_spritestore";

		public const string s_menu_ui_reference = "s_menu_ui_reference";

		public const string s_missions = "s_missions";

		public const string s_overlay_combo = "s_overlay_combo";

		public const string s_overlay_debug_display = "s_overlay_debug_display";

		public const string s_overlay_debug_status = "s_overlay_debug_status";

		public const string s_overlay_dialog_background = "s_overlay_dialog_background";

		public const string s_overlay_eggman_ftue_01 = "s_overlay_eggman_ftue_01";

		public const string s_overlay_eggman_ftue_02 = "s_overlay_eggman_ftue_02";

		public const string s_overlay_eggman_ftue_03 = "s_overlay_eggman_ftue_03";

		public const string s_overlay_eggman_ftue_04 = "s_overlay_eggman_ftue_04";

		public const string s_overlay_event_pop_up = "s_overlay_event_pop_up";

		public const string s_overlay_ftue_dash_bar = "s_overlay_ftue_dash_bar";

		public const string s_overlay_ftue_enerbeam = "s_overlay_ftue_enerbeam";

		public const string s_overlay_ftue_text_box = "s_overlay_ftue_text_box";

		public const string s_overlay_game_swipe = "s_overlay_game_swipe";

		public const string s_overlay_gesture_down = "s_overlay_gesture_down";

		public const string s_overlay_gesture_left = "s_overlay_gesture_left";

		public const string s_overlay_gesture_right = "s_overlay_gesture_right";

		public const string s_overlay_gesture_success = "s_overlay_gesture_success";

		public const string s_overlay_gesture_taps = "s_overlay_gesture_taps";

		public const string s_overlay_gesture_up = "s_overlay_gesture_up";

		public const string s_overlay_info = "s_overlay_info";

		public const string s_overlay_info_results = "s_overlay_info_results";

		public const string s_overlay_ingame_combo_protected = "s_overlay_ingame_combo_protected";

		public const string s_overlay_ingame_countdown = "s_overlay_ingame_countdown";

		public const string s_overlay_ingame_dashchargedprompt = "s_overlay_ingame_dashchargedprompt";

		public const string s_overlay_ingame_event = "s_overlay_ingame_event";

		public const string s_overlay_ingame_floating_score = "s_overlay_ingame_floating_score";

		public const string s_overlay_ingame_freerevive = "s_overlay_ingame_freerevive";

		public const string s_overlay_ingame_mission = "s_overlay_ingame_mission";

		public const string s_overlay_ingame_ringsbanked = "s_overlay_ingame_ringsbanked";

		public const string s_overlay_ingame_switch = "s_overlay_ingame_switch";

		public const string s_overlay_ingameHUD = "s_overlay_ingameHUD";

		public const string s_overlay_knuckle_slam = "s_overlay_knuckle_slam";

		public const string s_overlay_menu_background = "s_overlay_menu_background";

		public const string s_overlay_purchase_blocker = "s_overlay_purchase_blocker";

		public const string s_overlay_shadow_ftue_01 = "s_overlay_shadow_ftue_01";

		public const string s_overlay_shadow_ftue_02 = "s_overlay_shadow_ftue_02";

		public const string s_overlay_shadow_ftue_03 = "s_overlay_shadow_ftue_03";

		public const string s_overlay_sprite_ingame_feedback = "s_overlay_sprite_ingame_feedback";

		public const string s_prizes = "s_prizes";

		public const string s_sprites = "s_sprites";

		public const string s_tracks = "s_tracks";

		public const string s_vendor = "s_vendor";
	}
}
