namespace TalviMex.Manager
{
    /// <summary>
    /// Unit of angles that a worksheet is calculated in (saved with the worksheet's settings)
    /// </summary>
    public enum AnglesType
    {
        Radians,
        Degrees
    }
}
