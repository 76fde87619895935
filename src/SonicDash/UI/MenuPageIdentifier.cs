namespace SonicDash.UI
{
    /// <summary>
    /// Full-screen menu pages (the page scenes in SceneNames and the ones the code names). Each value is
    /// HLCRC32.GenerateInt of the member name, the CRC that GuiPageRegistry keys a loaded page by
    /// (GuiList.IdentifierToCRC(page.Identifier)). Zero means no page: it is what CurrentPageID and
    /// NextPageID give when there is none, and the code spells it in several ways.
    /// </summary>
    public enum MenuPageIdentifier
    {
        NONE = 0,
        None = 0,
        none = 0,
        INVALID = 0,
        Invalid = 0,
        invalid = 0,
        achievements = 786268417,
        additional_licenses = 974933014,
        character_loadout = -398478976,
        characterselect = -1057612095,
        credits = -1092079999,
        debug = -1822771112,
        debug_abilities = 1435984729,
        debug_popups = 555649212,
        events = -1401378635,
        Events_Info = 2122902075,
        inbox = -2115105594,
        landing = 281358826,
        landing_TEMP = 1368713528,
        leaderboards = 378216168,
        mission_prize = 1050749699,
        moregames = -1478574990,
        pause = 677735698,
        progressLadder = -1485940405,
        results = 1616649195,
        ringstore = -16114526,
        settings = 448421690,
        splash = 1170729743,
        sprite_drop = -1089714353,
        sprite_select = 1118438000,
        spriteRoster = 216248185,
        spritestore = 1835756033,
        ui_reference = 334489521,
    }
}
