/*
 * Expands an expression, held as an array of EquImage elements, by substituting the bodies of
 * defined parameters into it. Alternative first expands calls of function-type parameters with
 * VarInserter, then replaces variable-type names with ParamInserter, running each pass over every
 * stored parameter in index order before the expression itself. Each parameter only sees
 * parameters with a smaller index and is rewritten in place, so later definitions already hold the
 * expanded earlier ones and one pass over the expression suffices. The bodies in pars stay changed
 * after each call.
 */
using System;
using torronex;
using NuLib;

namespace BelreRex
{
    /// <summary>
    /// Содержит элементы, предоставляющие информацию о параметрах.
    /// </summary>
    public class ParamWizard
    {
        /// <summary>
        /// Массив параметров.
        /// </summary>
        public Parametr[] pars;
        /// <summary>
        /// ParamInserter leaves unreplaced any element whose text appears here, and null excludes
        /// nothing. Only the two-argument Alternative sets it, and only for the final pass over
        /// value.
        /// </summary>
        private NuLib.EquImage[] ei;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="BelreRex.ParamWizard"/>.
        /// </summary>
        /// <param name="pars">
        /// Массив параметров.
        /// </param>
        public ParamWizard(Parametr[] pars)
        {
            this.pars = pars;
        }

        /// <summary>
        /// Подставляет содержимое выражения другого параметра в текущее выражение.
        /// </summary>
        /// <param name="value">
        /// Массив элементов, представляющих арифметическое выражение в виде объекта типа <see cref="T:NuLib.EquImage"/>.
        /// </param>
        /// <returns>
        /// Возвращает <see cref="T:NuLib.EquImage"/>, представляющий арифметическое выражение, которое не содержит в себе элементов,
        /// заменённых выражениями других параметров.
        /// </returns>
        public EquImage[] Alternative(EquImage[] value)
        {
            // With no parameters the expression is returned unchanged.
            if (pars == null)
                return value;
            ei = null;
            // Passing i as the count lets parameter i draw only on parameters 0 to i-1. With a :=
            // 1 and b := a + 1, b's body becomes 1 + 1 before any expression uses it.
            for (int i = 0; i < pars.Length; i++)
            {
                if (pars[i] != null)
                    pars[i].ans = VarInserter(pars[i].ans, i);
            }
            // The expression itself may use every parameter.
            value = VarInserter(value, pars.Length);
            for (int i = 0; i < pars.Length; i++)
            {
                if (pars[i] != null)
                    pars[i].ans = ParamInserter(pars[i].ans, i);
            }
            return ParamInserter(value, pars.Length);
        }

        /// <summary>
        /// Подставляет содержимое выражения другого параметра в текущее выражение.
        /// </summary>
        /// <param name="value">
        /// Массив элементов, составляющих арифметическое выражение в виде объекта типа <see cref="T:NuLib.EquImage"/>.
        /// </param>
        /// <param name="ei">
        /// Массив элементов, составляющих арифметическое выражение, на которое следует заменить текущее выражение.
        /// </param>
        /// <returns>
        /// Возвращает <see cref="T:NuLib.EquImage"/>, представляющий арифметическое выражение, которое не содержит в себе элементов,
        /// заменённых выражениями других параметров.
        /// </returns>
        public EquImage[] Alternative(EquImage[] value, EquImage[] ei)
        {
            // Requires pars to be non-null. ei is cleared so that expanding the parameters' own
            // bodies excludes nothing.
            this.ei = null;
            for (int i = 0; i < pars.Length; i++)
            {
                if (pars[i] != null)
                    pars[i].ans = VarInserter(pars[i].ans, i);
            }
            value = VarInserter(value, pars.Length);

            for (int i = 0; i < pars.Length; i++)
            {
                if (pars[i] != null)
                    pars[i].ans = ParamInserter(pars[i].ans, i);
            }
            // Set only now, so the exclusions apply to the expression's names and not to the
            // parameters' bodies.
            this.ei = ei;
            return ParamInserter(value, pars.Length);
        }

        /// <summary>
        /// Replaces each call of a function-type parameter whose name, type and argument count
        /// match with that parameter's body, with the formal variables in it swapped for the actual
        /// argument elements. The array is scanned from its end and the parameters from
        /// paramCount-1 down, so the latest matching definition wins.
        /// </summary>
        private NuLib.EquImage[] VarInserter(NuLib.EquImage[] value, int paramCount)
        {
            for (int i = value.Length - 1; i >= 0; i--)
            {
                for (int j = paramCount - 1; j >= 0; j--)
                {
                    //Определить не только соответствие текста, но и типа
                    if (pars[j] != null && value[i].Text == pars[j].equ && value[i].Type == pars[j].type && pars[j].var != null && value[i].ChildCount == pars[j].var.Length)
                    {
                        int pn;
                        // enter holds the elements of each argument, and pn is how many elements
                        // before i they span, so the call occupies positions i - pn through i.
                        NuLib.OPZAlg[] enter = NuLib.OPZAlg.Localizer(value, i, out pn);

                        // Every parameter is deep-copied so that substituting arguments changes
                        // only the copy and not the stored body that later calls use.
                        Parametr[] tmpPars = new Parametr[pars.Length];
                        for (int r = 0; r < pars.Length; r++)
                        {
                            if (pars[r] != null)
                            {
                                NuLib.EquImage[] tmpE = new NuLib.EquImage[pars[r].ans.Length];
                                string[] tmpV=null;
                                if (pars[r].var != null)
                                {
                                    tmpV = new string[pars[r].var.Length];
                                    for (int k = 0; k < tmpV.Length; k++)
                                    {
                                        tmpV[k] = pars[r].var[k];
                                    }
                                }
                                for (int k = 0; k < tmpE.Length; k++)
                                {
                                    tmpE[k] = new EquImage(pars[r].ans[k]);
                                }
                                tmpPars[r] = new Parametr(pars[r].equ, tmpE, tmpV, pars[r].type);
                            }
                        }


                        for (int k = 0; k < tmpPars[j].ans.Length; k++)
                        {
                            for (int l = 0; l < tmpPars[j].var.Length; l++)
                            {
                                if( tmpPars[j].ans[k].Text == tmpPars[j].var[l] )
                                {
                                    // One variable element is swapped for the argument's elements:
                                    // body [u, u, *] with u bound to [2, 3, +] becomes [2, 3, +,
                                    // u, *].
                                    NuLib.EquImage[] tempEI = new NuLib.EquImage[tmpPars[j].ans.Length + enter[l].arr.Length - 1];

                                    int o = 0;
                                    for (o = 0; o < k; o++)
                                        tempEI[o] = tmpPars[j].ans[o];
                                    for (int m = 0; m < enter[l].arr.Length; m++, o++)
                                        tempEI[o] = enter[l].arr[m];
                                    for (int m = k + 1; o < tempEI.Length; o++, m++)
                                        tempEI[o] = tmpPars[j].ans[m];

                                    tmpPars[j].ans = tempEI;

                                    // Skips past the inserted argument so its elements are not
                                    // matched against the variable names again.
                                    k += enter[l].arr.Length - 1;
                                    break;
                                }
                            }
                        }

                        // Removes the pn argument elements and the call element and puts the body
                        // in their place: a value of length 3 with pn 2 and a body of 5 gives 3 +
                        // 5 - 1 - 2 = 5 elements.
                        NuLib.EquImage[] tmp = new NuLib.EquImage[value.Length + tmpPars[j].ans.Length - 1 - pn];
                        int m1 = 0;
                        for (m1 = 0; m1 < i - pn; m1++)
                            tmp[m1] = value[m1];
                        for (int m = 0; m < tmpPars[j].ans.Length; m++, m1++)
                            tmp[m1] = tmpPars[j].ans[m];
                        for (int m = i + 1; m < value.Length; m++, m1++)
                            tmp[m1] = value[m];
                        // After the outer loop's decrement the scan resumes at the body's
                        // second-to-last element, so calls nested in the body are expanded too.
                        i += (tmpPars[j].ans.Length - 1 - pn);
                        value = tmp;

                        break;
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Replaces each element that names a variable-type parameter with that parameter's body,
        /// taking the latest matching definition and skipping null texts and names listed in ei.
        /// The inserted elements are the parameter's own EquImage objects, not copies as in
        /// VarInserter.
        /// </summary>
        private NuLib.EquImage[] ParamInserter(NuLib.EquImage[] value, int paramCount)
        {
            for (int i = value.Length - 1; i >= 0; i--)
            {
                for (int j = paramCount - 1; j >= 0; j--)
                {
                    if (pars[j] != null && value[i].Text != null)
                    {
                        //Избежать рекурсии и исключить некоторые переменные из рассмотрения
                        if (ei != null)
                        {
                            bool dontConsider = false;
                            for (int k = 0; k < ei.Length; k++)
                            {
                                if (ei[k] != null && ei[k].Text == value[i].Text)
                                {
                                    dontConsider = true;
                                    break;
                                }
                            }
                            if (dontConsider)
                                continue;
                        }

                        //Замена константы или переменной выражением
                        if (value[i].Text == pars[j].equ && value[i].Type == NuLib.EquType.Variable && pars[j].type == NuLib.EquType.Variable)
                        {
                            //Не заменять x на выражение при последующем графическом вычислении
                            if (value[value.Length - 1].Type == NuLib.EquType.Function && value[value.Length - 1].Text == Function.Graph && pars[j].type == NuLib.EquType.Variable && pars[j].equ == "x")
                            {
                                continue;
                            }
                            // The array grows by the body's length minus the one name it replaces.
                            NuLib.EquImage[] tmp = new NuLib.EquImage[value.Length + pars[j].ans.Length - 1];
                            int m = 0;
                            for (m = 0; m < i; m++)
                                tmp[m] = value[m];
                            for (int k = 0; k < pars[j].ans.Length; k++, m++)
                                tmp[m] = pars[j].ans[k];
                            for (int k = i + 1; k < value.Length; k++, m++)
                                tmp[m] = value[k];
                            value = tmp;
                            // No index adjustment follows, so the inserted body is not rescanned.
                            // This relies on Alternative having already expanded the parameter
                            // bodies.
                            break;
                        }
                    }
                }
            }
            return value;
        }
    }
}
