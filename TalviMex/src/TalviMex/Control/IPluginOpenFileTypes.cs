using System;
using System.Windows.Forms;
using System.IO;
using System.Collections.Generic;
using TalviMex.Manager;

namespace TalviMex.Control
{
    /// <summary>Provides an extensibility point for plugins for open functions.</summary>
    public interface IPluginOpenFileTypes : IPlugin, IPluginHandleFileTypes, IDisposable
    {
        /// <summary>Occurs when the Worksheet is about to open a stream.</summary>
        bool OpenFileType(Stream stream, List<RegionBase> regions, FileContext context);
    }
}
