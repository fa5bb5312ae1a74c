using System;
using System.Windows.Forms;
using TalviMex.Manager;

namespace TalviMex.Control
{
    /// <summary>Provides an extensibility point for plugin for custom drawing.</summary>
    public interface IPluginRegionDrawing : IPlugin, IDisposable
    {
        /// <summary>Occurs when the RegionProvider is about to draw notification.</summary>
        bool PrepareDrawing(RegionBase sender);
        /// <summary>Occurs when the RegionProvider is about to draw output</summary>
        bool ProceedDrawing(RegionBase sender, PaintEventArgs e);
    }
}
