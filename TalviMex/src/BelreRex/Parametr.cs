namespace BelreRex
{
    /// <summary>
    /// Содержит сведения о параметре в арифметическом выражении.
    /// </summary>
    public class Parametr
    {
        /// <summary>
        /// Позволяет определить соответствие любых фраз и определений элементам арифметических выражений.
        /// </summary>
        public string equ;
        /// <summary>
        /// Представляет арифметическое выражение, содержащее элементы в виде <see cref="T:NuLib.EquImage"/>.
        /// </summary>
        public NuLib.EquImage[] ans;
        /// <summary>
        /// Тип, к которому относится данный параметр.
        /// </summary>
        public NuLib.EquType type;
        /// <summary>
        /// Представляет массив вычисляемых переменных в арифметическом выражении.
        /// </summary>
        public string[] var;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="BelreRex.Parametr"/>.
        /// </summary>
        /// <param name="equ">
        /// Позволяет определить соответствие любых фраз и определений элементам арифметических выражений.
        /// </param>
        /// <param name="ans">
        /// Представляет арифметическое выражение, содержащее элементы в виде <see cref="T:NuLib.EquImage"/>.
        /// </param>
        public Parametr(string equ, NuLib.EquImage[] ans)
        {
            this.equ = equ;
            this.ans = ans;
            type = NuLib.EquType.Variable;
            // This constructor makes a plain variable with no argument list.
            var = null;
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="BelreRex.Parametr"/>, относящийся к типу, определенному перечислением <see cref="T:NuLib.EquType"/>.
        /// </summary>
        /// <param name="equ">
        /// Позволяет определить соответствие любых фраз и определений элементам арифметических выражений.
        /// </param>
        /// <param name="ans">
        /// Представляет арифметическое выражение, содержащее элементы в виде <see cref="T:NuLib.EquImage"/>.
        /// </param>
        /// <param name="var">
        /// Позволяет определить соответствие вычисляемым параметрам этого экземпляра в арифметическом выражении.
        /// </param>
        /// <param name="type">
        /// Тип, к которому относится данный параметр.
        /// </param>
        public Parametr(string equ, NuLib.EquImage[] ans, string[] var, NuLib.EquType type)
        {
            // The arrays are stored by reference, not copied.
            this.equ = equ;
            this.ans = ans;
            this.var = var;
            this.type = type;
        }
    }
}
