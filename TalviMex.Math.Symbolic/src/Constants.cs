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

        static MItem Named(string text) => new MItem(new MItem[] { }, text, Manager.TermType.Operand, Manager.TermOrigin.Predefined, false, false);

        /// <summary>
        /// Infinities; [0] is the infinity the operators of MItem treat apart.
        /// </summary>
        public static readonly MItem[] Infinites = { Named(Manager.Symbols.Infinity) };
        /// <summary>
        /// Exponent forms; [0] is the 1 written above a fraction bar that has no other numerator,
        /// and the base whose every power is one.
        /// </summary>
        public static readonly MItem[] Exps = { new MItem("1") };
        /// <summary>
        /// Numbers the operators of MItem recognise by their place: [10] the imaginary unit, [8] its
        /// opposite (the odd powers of [10] alternate between them), [14] the flag a unit's name
        /// starts with, whose powers of powers fold. The other places are not read.
        /// </summary>
        public static readonly MItem[] Numbers = {
            null, null, null, null, null, null, null, null,
            new MItem(Manager.GlobalParams.Operations[37] + Manager.Symbols.ImaginaryUnit), null,
            new MItem(Manager.Symbols.ImaginaryUnit), null, null, null,
            new MItem(Manager.Symbols.UnitChar) };
        /// <summary>
        /// Positive constants the operators of MItem recognise by their place: [13] the base of Ln,
        /// [14] the base of Lg, [17] pi; powers of powers of them fold. The other places are not read.
        /// </summary>
        public static readonly MItem[] Consts = {
            null, null, null, null, null, null, null, null, null, null, null, null, null,
            new MItem("e"), new MItem("10"), null, null, new MItem("π") };
    }
}
