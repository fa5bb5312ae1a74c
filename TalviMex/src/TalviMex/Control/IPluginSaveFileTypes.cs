using System;
using System.Windows.Forms;
using System.IO;
using TalviMex.Manager;

namespace TalviMex.Control
{
    /// <summary>Provides an extensibility point for plugins for save functions.</summary>
    public interface IPluginSaveFileTypes : IPlugin, IPluginHandleFileTypes, IDisposable
    {
        /// <summary>Occurs when the Worksheet is about to save a stream.</summary>
        bool SaveFileType(Stream stream, RegionsEnumerator enumerator, FileContext context);
    }
}
