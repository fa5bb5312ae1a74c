using TalviMex.Manager;

namespace TalviMex.Control
{
    /// <summary>
    /// The members that the region classes call on the canvas under its later name Worksheet.
    /// </summary>
    public sealed partial class CanvasControl
    {
        /// <summary>
        /// Creates a new region of the kind registered under the tag name: the first enabled
        /// region plugin whose new region is of a type (or derives from a type) of that name.
        /// </summary>
        /// <param name="tagName">The type name of the region kind.</param>
        /// <param name="region">The new region, or null when no plugin supplies that kind.</param>
        /// <returns>True when a region was created.</returns>
        public static bool TryGetRegionByTagName(string tagName, out CommonControl region)
        {
            foreach (PluginInfo info in GlobalParams.Plugins)
            {
                IPluginCustomRegion plugin = info.Plugin as IPluginCustomRegion;
                if (!info.Enabled || plugin == null)
                    continue;
                CommonControl candidate = plugin.CreateNew();
                for (System.Type type = candidate == null ? null : candidate.GetType(); type != null; type = type.BaseType)
                {
                    if (type.Name == tagName)
                    {
                        region = candidate;
                        return true;
                    }
                }
            }
            region = null;
            return false;
        }
    }
}
