namespace TalviMex.Math.Symbolic
{
    /// <summary>
    /// Provides predefined symbolic constants.
    /// </summary>
    public class Constants
    {
        public Constants() { }

        /// <summary>
        /// Constant equal to 0.
        /// </summary>
        public static readonly MItem Zero = new MItem(new MItem[] { }, TextResources.ai(801196997), Manager.TermType.Operand, Manager.TermOrigin.Predefined, false, false);
        /// <summary>
        /// Constant equal to 1.
        /// </summary>
        public static readonly MItem One = new MItem(new MItem[] { }, TextResources.ai(801197005), Manager.TermType.Operand, Manager.TermOrigin.Predefined, false, false);
        /// <summary>
        /// Constant equal to 2.
        /// </summary>
        public static readonly MItem Two = new MItem(new MItem[] { }, TextResources.ai(801197013), Manager.TermType.Operand, Manager.TermOrigin.Predefined, false, false);
    }
}
