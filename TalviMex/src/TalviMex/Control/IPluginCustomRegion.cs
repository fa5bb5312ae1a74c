using System;
using TalviMex.Manager;

namespace TalviMex.Control
{
    /// <summary>Provides an extensibility point for plugins in regions container.</summary>
    public interface IPluginCustomRegion : IPlugin, IDisposable
    {
        /// <summary>
        /// Buttons this plugin adds to the menu.
        /// </summary>
        MenuButton[] MenuItems { get; }
        DragAndDropFileType[] DragAndDropFileTypes { get; }
        bool IsCurrentClipboardSupported { get; }
        /// <summary>
        /// Makes an empty region of the plugin's kind.
        /// </summary>
        RegionBase CreateNew();
        MenuButton[] GetContextMenuItems(MenuContext context);
    }
}
