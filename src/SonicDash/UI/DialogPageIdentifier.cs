namespace SonicDash.UI
{
    /// <summary>
    /// Dialog pages (the page scenes in SceneNames and the ones the code names). Each value is
    /// HLCRC32.GenerateInt of the member name, the CRC that GuiPageRegistry keys a loaded page by
    /// (GuiList.IdentifierToCRC(page.Identifier)). Zero means no page: it is what CurrentPageID and
    /// NextPageID give when there is none, and the code spells it in several ways.
    /// </summary>
    public enum DialogPageIdentifier
    {
        NONE = 0,
        account_changed = -1792551347,
        account_found = -1711342088,
        ad_dismiss = 50180284,
        age_gate = -1281854557,
        bundle_upsell = 390401877,
        change_name = -1039415230,
        character_locked_info = 406464110,
        character_select_info = -1742508824,
        character_unpurchased = 536317530,
        cloud_conflict = -1027790132,
        currency_shortfall = -1173729250,
        daily_login_bonus = -1303276530,
        download_content = -1387999597,
        event_advert = -1718125402,
        event_enter = 127176381,
        event_teaser = -831957127,
        facebook_login_advert = -1711488618,
        facebook_login_confirm = -744313339,
        friend_info = -1374940600,
        general_information = 1375566732,
        inbox_levelup = 2053259923,
        inbox_message = 2088159615,
        league_ranking = -957423778,
        level_up_interstitial = -1415158328,
        new_features = 123121600,
        one_time_only = -627392404,
        player_code = 720412500,
        purchase_confirmed = -1292512536,
        purchaseconfirmation = -1832761404,
        rate_us = 650295546,
        revive = 350899939,
        share = 284779173,
        sprite_drop_dialog = 29453334,
        sprite_evolve_results = -824168899,
        sprite_inventory_popups = -2120094178,
        sprite_slot = 1662476810,
        targetted_offer = -1257447255,
        tickets = -1413914101,
        ticketsconfirm = -767986960,
        timed_offers = 1353380374,
        update_game = 146315756,
        upgrade_confirm = -1921885090,
        vip_main = -1044253164,
        won_VIP = 628314825,
    }
}
