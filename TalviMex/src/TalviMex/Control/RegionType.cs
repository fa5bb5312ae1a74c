/*
 * Region kinds stored as bytes; Picture is 6, after Area's 5.
 */
namespace TalviMex.Control
{
    using System;

    public enum RegionType : byte
    {
        None = 0,
        Math = 1,
        Text = 2,
        Picture = 6,
        Plot = 3,
        Separator = 4,
        Area = 5
    }
}
