namespace SonicDash.UI
{
    /// <summary>
    /// Overlay pages (the page scenes in SceneNames and the ones the code names). Each value is
    /// HLCRC32.GenerateInt of the member name, the CRC that GuiPageRegistry keys a loaded page by
    /// (GuiList.IdentifierToCRC(page.Identifier)). Zero means no page: it is what CurrentPageID and
    /// NextPageID give when there is none, and the code spells it in several ways.
    /// </summary>
    public enum OverlayPageIdentifier
    {
        NONE = 0,
        none = 0,
        combo = 1321455541,
        debug_display = -1286483118,
        debug_status = 615182857,
        dialog_background = 1321665277,
        eggman_ftue_01 = 416624658,
        eggman_ftue_02 = -2116263512,
        eggman_ftue_03 = -153398978,
        eggman_ftue_04 = 1757398173,
        event_pop_up = 1651962317,
        ftue_dash_bar = 734353896,
        ftue_enerbeam = 1694399542,
        ftue_text_box = 313524736,
        game_swipe = 378892249,
        gesture_down = 164953357,
        gesture_left = 1867287134,
        gesture_right = -1452858259,
        gesture_success = -867667139,
        gesture_taps = 2132049286,
        gesture_up = -1293249586,
        hud = 1592628359,
        hud_overlay_menu = 304512164,
        info = 880201384,
        info_results = -493276555,
        ingame_combo_protected = -1446766310,
        ingame_countdown = 1816482294,
        ingame_dashchargedprompt = -2054923439,
        ingame_event = -647706263,
        ingame_floating_score = 650394113,
        ingame_freerevive = -17086329,
        ingame_mission = -2035651645,
        ingame_ringsbanked = -663264136,
        ingame_switch = -1042972191,
        ingameHUD = 71337118,
        knuckle_slam = -24536657,
        menu_background = 1648033661,
        purchase_blocker = -895194281,
        shadow_ftue_01 = 722455809,
        shadow_ftue_02 = -1308189509,
        shadow_ftue_03 = -989746131,
        sprite_ingame_feedback = 464349889,
    }
}
