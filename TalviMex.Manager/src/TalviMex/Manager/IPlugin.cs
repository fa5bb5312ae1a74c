namespace TalviMex.Manager
{
    /// <summary>
    /// Defines default plugin interface
    /// </summary>
    public interface IPlugin : System.IDisposable
    {
        /// <summary>
        /// Gets array of dependent assemblies inforation
        /// </summary>
        AssemblyInfo[] Dependences { get; }

        /// <summary>
        /// Initialize current plugin
        /// </summary>
        void Initialize();
    }
}
