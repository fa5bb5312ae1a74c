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

        /// <summary>
        /// Gets the text of the clicked menu item
        /// </summary>
        public string MenuItemText { get { return MenuButton == null ? null : MenuButton.Text; } }

        /// <summary>
        /// Gets the text of the clicked menu item
        /// </summary>
        public string Text { get { return MenuItemText; } }

        /// <summary>
        /// Gets whether the clicked menu item was checked before the click
        /// </summary>
        public bool MenuItemChecked { get { return MenuButton != null && MenuButton.Checked; } }
    }
}
