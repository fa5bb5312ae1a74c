using System;
using System.Windows.Forms;
using TalviMex.Manager;

namespace TalviMex.Control
{
    /// <summary>Provides an extensibility point for plugins for file (handle) functions.</summary>
    public interface IPluginHandleFileTypes : IPlugin, IDisposable
    {
        /// <summary>Gets file types that this file plugin handled.</summary>
        FileType[] FileTypesHandled { get; }
    }
}
