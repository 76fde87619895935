namespace SonicDash.UI
{
    /// <summary>
    /// The three kinds of page. GuiList indexes its scene paths by this order and lower-cases the
    /// names for scene names (s_menu_..., s_dialog_..., s_overlay_...).
    /// </summary>
    public enum PageType
    {
        Menu,
        Dialog,
        Overlay
    }
}
