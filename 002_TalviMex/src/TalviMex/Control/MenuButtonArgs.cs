#region Using directives


#endregion

namespace TalviMex.Control
{
    /// <summary>
    /// Used as argument for menu button events
    /// </summary>
    public class MenuButtonArgs
    {
        /// <summary>
        /// Gets/sets the current region
        /// </summary>
        public RegionBase CurrentRegion { get; set; }

        /// <summary>
        /// Gets/sets the menu button
        /// </summary>
        public MenuButton MenuButton { get; set; }

        /// <summary>
        /// Gets/sets the current file path for save and open operations
        /// </summary>
        public string DialogPath { get; set; } 
    }
}
