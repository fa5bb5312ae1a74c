#region Using directives

#endregion

namespace TalviMex.Control
{
    /// <summary>
    /// Carries the regions and the menu items that already exist into the menu build. Both arrays
    /// may be null unless callers set them.
    /// </summary>
    public class MenuContext
    {
        /// <summary>
        /// Gets/sets the current region
        /// </summary>
        public RegionBase[] CurrentRegions { get; set; }

        /// <summary>
        /// Gets/sets the existing menu items before starting to build up
        ///  the final menu
        /// </summary>
        public MenuButton[] ExistingMenuItems { get; set; }
    }
}
