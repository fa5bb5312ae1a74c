using System.Drawing;

namespace TalviMex.Control
{
    /// <summary>Represents expression that has a additional information about output.</summary>
    public interface IRegionWithTooltip
    {
        /// <summary>
        /// Returns false when the region has no tooltip image.
        /// </summary>
        bool TryGetTooltip(out Bitmap bmp);
    }
}
