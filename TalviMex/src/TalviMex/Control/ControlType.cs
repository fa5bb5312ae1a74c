/*
 * Byte-sized control kinds numbered 0 to 5, with None as 0.
 */
namespace TalviMex.Control {
    using System;
    
    public enum ControlType : byte {
        None = 0,
        Math = 1,
        Text = 2,
        Plot = 3,
        Area = 4,
        Picture = 5,
    }
}
