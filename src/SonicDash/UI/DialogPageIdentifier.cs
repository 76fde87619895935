namespace SonicDash.UI
{
    /// <summary>
    /// Dialog pages. Each value is HLCRC32.GenerateInt of the member name, the same CRC that
    /// GuiPageRegistry keys a loaded page by (GuiList.IdentifierToCRC(page.Identifier)), so a page
    /// loaded from its scene answers to the id it was asked for. Zero means no page: it is what
    /// CurrentPageID and NextPageID give for an empty stack, and the code spells it in several ways.
    /// </summary>
    public enum DialogPageIdentifier
    {
        NONE = 0,
        age_gate = -1281854557,
        character_select_info = -1742508824,
        currency_shortfall = -1173729250,
        daily_login_bonus = -1303276530,
        event_enter = 127176381,
        facebook_login_confirm = -744313339,
        general_information = 1375566732,
        inbox_message = 2088159615,
        league_ranking = -957423778,
        level_up_interstitial = -1415158328,
        purchase_confirmed = -1292512536,
        rate_us = 650295546,
        revive = 350899939,
        sprite_drop_dialog = 29453334,
        sprite_inventory_popups = -2120094178,
        tickets = -1413914101,
        upgrade_confirm = -1921885090,
        vip_main = -1044253164,
        won_VIP = 628314825,
    }
}
