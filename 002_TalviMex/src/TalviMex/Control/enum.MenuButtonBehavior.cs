namespace TalviMex.Control
{
    /// <summary>Indicating the behavior of a menu button.</summary>
    public enum MenuButtonBehavior : int
    {
        /// <summary>This menu item is always enabled.</summary>
        AlwaysEnabled               = (1 << 0),
        /// <summary>This menu item is disabled, when cursor is in a custom region..</summary>
        DisableWhenInsideRegion     = (1 << 1),
        /// <summary>This menu item is disabled, when cursor isn't in a custom region..</summary>
        DisableWhenOutsideRegion    = (1 << 2),
        /// <summary>This menu item is disabled, when some regions are selected..</summary>
        DisableWhenRegionsSelected  = (1 << 3)
    };
}
