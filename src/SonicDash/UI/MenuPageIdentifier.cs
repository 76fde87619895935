namespace SonicDash.UI
{
    /// <summary>
    /// Full-screen menu pages. Each value is HLCRC32.GenerateInt of the member name, the same CRC that
    /// GuiPageRegistry keys a loaded page by (GuiList.IdentifierToCRC(page.Identifier)), so a page
    /// loaded from its scene answers to the id it was asked for. Zero means no page: it is what
    /// CurrentPageID and NextPageID give for an empty stack, and the code spells it in several ways.
    /// </summary>
    public enum MenuPageIdentifier
    {
        INVALID = 0,
        Invalid = 0,
        NONE = 0,
        None = 0,
        invalid = 0,
        none = 0,
        character_loadout = -398478976,
        characterselect = -1057612095,
        events = -1401378635,
        Events_Info = 2122902075,
        landing = 281358826,
        leaderboards = 378216168,
        mission_prize = 1050749699,
        pause = 677735698,
        progressLadder = -1485940405,
        results = 1616649195,
        settings = 448421690,
        spriteRoster = 216248185,
    }
}
