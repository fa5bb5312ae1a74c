#region Using directives

using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace TalviMex.Control
{
    /// <summary>
    /// Describes one menu or toolbar button and its child buttons. The constructors leave every
    /// reference property non-null except Action, Data and Icon.
    /// </summary>
    public class MenuButton
    {
        #region properties

        /// <summary>
        /// Gets/sets the text of this button
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Gets/sets the name of this button
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets/sets the index of this button
        /// </summary>
        public int  Index { get; set; }

        /// <summary>
        /// Gets/sets the shortcut key for this button
        /// </summary>
        public Keys ShortcutKey { get; set; }

        /// <summary>
        /// Gets/sets the behavior of the button, 
        ///  i.e. how to determine it enabled state
        /// </summary>
        public MenuButtonBehavior Behavior { get; set; }

        /// <summary>
        /// Gets/sets the string to indicate the shortcutkey
        /// </summary>
        public string ShortcutKeyDisplayString { get; set; }

        /// <summary>
        /// Gets/sets the icon for this button
        /// </summary>
        public Image Icon { get; set; }

        /// <summary>
        /// Get/sets a value indicating whether this button is checked
        /// </summary>
        public bool Checked { get; set; }

        /// <summary>
        /// Gets/sets a value indicating whether this button is enabled
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets/sets a value indicating whether this button is visible
        /// </summary>
        public bool Visible { get; set; }

        /// <summary>
        /// Gets the children of this button
        /// </summary>
        public List<MenuButton>  Children { get; private set; }

        void ResetChildren(List<MenuButton> c)
        {
            // Stores the given list reference as is and does not copy it. Whoever passes the list
            // shares it with this button.
            this.Children = c;
        }


        /// <summary>
        /// Gets/sets the save file filter used when showing a save file dialog
        /// </summary>
        public string SaveFileFilter { get; set; }

        /// <summary>
        /// Gets/sets the save file filter used when showing an open file dialog
        /// </summary>
        public string OpenFileFilter { get; set; }

        /// <summary>
        /// Gets/sets the action to execute for this button
        /// </summary>
        public ButtonAction Action { get; set; }

        /// <summary>
        /// Gets/sets the data for this button
        /// </summary>
        public object Data { get; set; }

        #endregion

        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MenuButton"/> class
        /// </summary>
        public MenuButton(MenuButton item)
            : this(item.Text, item.Action)
        {
            // The chained constructor has already applied every default and set Text and Action.
            // The lines below overwrite the defaults with the source's values, so a property left
            // out here keeps its default rather than the source's value.
            this.Name = item.Name;
            this.Data = item.Data;
            this.ShortcutKey = item.ShortcutKey;
            this.Icon = item.Icon;
            this.Checked = item.Checked;
            this.Visible = item.Visible;
            this.ShortcutKeyDisplayString = item.ShortcutKeyDisplayString;
            // The copy shares the source's Children list. A child appended to either button shows
            // up in both.
            this.ResetChildren(item.Children);
            this.Behavior = item.Behavior;
            this.Index = item.Index;
            this.Enabled = item.Enabled;
            this.SaveFileFilter = item.SaveFileFilter;
            this.OpenFileFilter = item.OpenFileFilter;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MenuButton"/> class
        /// </summary>
        /// <param name="text">The display text</param>
        public MenuButton(string text)
        {
            this.Text                       = text;
            this.Name                       = string.Empty;
            this.Action                     = null;
            this.Data                       = null;
            this.ShortcutKey                = Keys.None;
            this.Icon                       = null;
            this.Checked                    = false;
            this.Visible                    = true;
            this.ShortcutKeyDisplayString   = string.Empty;
            // Each button starts with its own empty list, so AppendChild never meets a null
            // Children.
            this.ResetChildren(new List<MenuButton>());
            this.Behavior                   = MenuButtonBehavior.AlwaysEnabled;
            // An unset index is the largest int, so any index assigned explicitly is smaller or
            // equal.
            this.Index                      = int.MaxValue;
            this.Enabled                    = true;
            this.SaveFileFilter             = string.Empty;
            this.OpenFileFilter             = string.Empty;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MenuButton"/> class
        /// </summary>
        /// <param name="text">The display text for the button</param>
        /// <param name="action">The action to execute when pressing the button</param>
        public MenuButton(string text, ButtonAction action)
            : this(text)
        {
            // This runs after this(text) has set Action to null, so the given action replaces that
            // default. Passing null leaves the button without an action.
            this.Action = action;
        }

        #endregion

        #region methods

        /// <summary>
        /// Appends a given child to the list of children
        /// </summary>
        /// <param name="child">The child to add</param>
        /// <returns>The inserted child</returns>
        public MenuButton AppendChild(MenuButton child)
        {
            // Nothing checks for null or duplicates. The same instance can be added twice and will
            // then appear twice.
            this.Children.Add(child);
            return child;
        }

        /// <summary>
        /// Appends a given child to the list of children
        /// </summary>
        /// <param name="text">The text for the child</param>
        /// <param name="action">The action for the child</param>
        /// <returns>The inserted child</returns>
        public MenuButton AppendChild(string text, ButtonAction action)
        {
            // The new child gets all defaults from the text constructor: visible, enabled,
            // always-enabled behavior and an empty child list.
            MenuButton child = new MenuButton(text, action);
            this.Children.Add(child);
            return child;
        }
        #endregion
    }
}
