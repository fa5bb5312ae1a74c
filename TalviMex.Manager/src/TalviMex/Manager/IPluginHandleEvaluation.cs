namespace TalviMex.Manager
{
    /// <summary>
    /// Defines that plugin is able to handle evaluation
    /// </summary>
    public interface IPluginHandleEvaluation : IPlugin
    {
        /// <summary>
        /// Gets array of defined in plugin <see cref="TermInfo"/>s
        /// </summary>
        TermInfo[] TermsHandled { get; }        
    }
}
