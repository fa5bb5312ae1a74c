namespace TalviMex.Control
{
    /// <summary>
    /// The members that the region classes call on the area bar under its later name AreaRegion.
    /// </summary>
    public partial class AreaControl
    {
        /// <summary>True for a separator: a lone bar that opens no area.</summary>
        public bool Single;

        /// <summary>The password that protects the area's content; empty when it is not protected.</summary>
        public string Password = string.Empty;

        /// <summary>True for the opening bar of an area.</summary>
        public bool Top
        {
            get { return top; }
        }

        /// <summary>True when the area is collapsed.</summary>
        public bool Collapsed
        {
            get { return collapsed; }
        }

        /// <summary>False when the regions of the area are not evaluated.</summary>
        public bool Evaluable
        {
            get { return Evaluate; }
        }

        /// <summary>
        /// A copy of the bar that stands for a password-protected area, so that the live bar is not handed out.
        /// </summary>
        public AreaControl CloneProtected()
        {
            AreaControl clone = new AreaControl(this);
            clone.Single = Single;
            clone.Password = Password;
            return clone;
        }
    }
}
