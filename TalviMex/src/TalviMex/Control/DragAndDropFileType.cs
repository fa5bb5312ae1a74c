namespace TalviMex.Control
{
    /// <summary>
    /// A kind of file that a region plugin accepts when it is dropped on the worksheet: its
    /// extensions (with the dot, e.g. ".png") and the action that turns a dropped file into a region.
    /// </summary>
    public class DragAndDropFileType
    {
        public DragAndDropFileType(string[] extensions, DragAndDropAction action)
        {
            this.Extensions = extensions;
            this.Action = action;
        }

        /// <summary>The extensions of the files, with the dot.</summary>
        public string[] Extensions { get; private set; }

        /// <summary>Makes a region from the path of the dropped file.</summary>
        public DragAndDropAction Action { get; private set; }
    }
}
