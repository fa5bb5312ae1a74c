using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace TalviMex.Control
{
    /// <summary>
    /// The members that the plugins (001 picture, 004 image export, 008 worksheet files) call on
    /// the region base under its later name RegionBase.
    /// </summary>
    public partial class CommonControl
    {
        /// <summary>The worksheet the region is placed on (set by CanvasControl.AddPluginRegion); null before.</summary>
        public CanvasControl Parent { get; set; }

        /// <summary>
        /// Fits the region to its worksheet once it is placed there; a region that depends on the
        /// page (e.g. a picture wider than the printable width) overrides it.
        /// </summary>
        public virtual void InitLayout()
        {
        }

        /// <summary>
        /// Writes the region's own content into the element that the file writer opened for it.
        /// Writes nothing here, so a region that adds attributes may still call it last.
        /// </summary>
        public virtual void ToXml(XmlTextWriter writer, FileParsingContext parsingContext)
        {
        }

        /// <summary>
        /// Reads the region's own content; the reader stands on the region's element. Reads
        /// nothing here, so the reader is not moved.
        /// </summary>
        public virtual void FromXml(XmlTextReader reader, FileParsingContext parsingContext)
        {
        }

        /// <summary>
        /// Draws the region, as the worksheet draws it but without the focus look, with its
        /// top-left corner at location (used by the image export).
        /// </summary>
        public void DrawToBitmap(Graphics graphics, Point location)
        {
            bool bFocused = focused;
            if (bFocused) focused = false;
            PrePainter();
            // The content is drawn 4 px inside the corner and the border at 3 px, as on the canvas.
            OnPaint(new PaintEventArgs(graphics, new Rectangle(location.X + 4, location.Y + 4, Size.Width, Size.Height)));
            if (Border)
                graphics.DrawRectangle(Pens.Black, location.X + 3, location.Y + 3, Size.Width - 7, Size.Height - 7);
            if (bFocused) focused = true;
        }
    }
}
