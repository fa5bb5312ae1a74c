//====================================================================================
// Tip: In order to preserve project file compatibility, any property of this class
//      must be declared in the same sequence as in the last Window&Mac version!
//====================================================================================

namespace TalviMex.Manager
{
  /// <summary>
  /// Information about and enabled-state of an IPlugin
  /// </summary>
  public sealed class PluginInfo {

    /// <summary>
    /// Settings for a new instance.
    /// </summary>
    /// <param name="plugin">Reference to the concrete plugin</param>
    /// <param name="info">Plugin information</param>
    public PluginInfo(IPlugin plugin, AssemblyInfo info, string location) {
      // Plugin, Info and Location are fixed at construction; only Enabled can change afterwards.
      // New entries start enabled.
      Plugin = plugin; Info = info; Location = location; Enabled = true; }

    /// <summary>
    /// Gets the reference to the actual plugin.
    /// </summary>
    public IPlugin Plugin { get { return plugin; } private set { plugin = value; } } private IPlugin plugin;

    /// <summary>
    /// Gets the information about the plugin.
    /// </summary>
    public AssemblyInfo Info { get {return info;} private set { info = value; } } private AssemblyInfo info;

    /// <summary>
    /// Absolute file path to plugin.
    /// </summary>
    public string Location { get {return location;} private set { location = value; } } private string location;

    /// <summary>
    /// Gets/sets a boolean value, stating if this plugin is enabled and will be loaded.
    /// </summary>
    public bool Enabled { get { return enabled; } set { enabled = value; } }
    /// <summary>
    /// TermInfo.IsPreserved consults only enabled plugins, so clearing this hides the plugin's
    /// terms from term lookup.
    /// </summary>
    private bool enabled;
  }
}
