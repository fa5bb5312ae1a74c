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
        DisableWhenRegionsSelected  = (1 << 3),
        /// <summary>The action creates a region that the host inserts at the cursor</summary>
        InsertRegion                = (1 << 4),
        /// <summary>The action sets up a region of the plugin's own kind</summary>
        RegionCreator               = (1 << 5),
        /// <summary>The item is listed among recently used commands</summary>
        Recent                      = (1 << 6),
        /// <summary>The action creates a new region</summary>
        CreateNewRegion             = (1 << 7),
        /// <summary>The item stays pressed until it is clicked again</summary>
        PushAndStick                = (1 << 8)
    };
}
