using System;

namespace BelreRex
{
    /// <summary>
    /// Описывает поведение, совершаемое при обработке заметки, а также события, возникающие при этом.    
    /// </summary>    
    internal class Evaluation
    {
        /// <summary>
        /// Тип проверки.
        /// </summary>
        public enum EquCheckType
        {
            /// <summary>
            /// Только уравнения.
            /// </summary>
            OnlyEquals,
            /// <summary>
            /// Только присваивания.
            /// </summary>
            OnlyDefinitions,
            /// <summary>
            /// Уравнения и присваивания.
            /// </summary>
            EqualsAndDefinitions
        }

        /// <summary>
        /// Набор элементов управления рабочего листа.
        /// </summary>
        public CommonControlsArrayList controls;
        /// <summary>
        /// Индекс элемента, вычисление которого следует выполнить первым.
        /// </summary>
        public int startIndex;
        /// <summary>
        /// Индекс элемента, вычисление которого следует выполнить последним.
        /// </summary>
        public int endIndex;

        /// <summary>
        /// Holds the Decision from the most recent calculation; each call creates a new one.
        /// </summary>
        internal Decision dec;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="BelreRex.Evaluation"/>.
        /// </summary>
        public Evaluation()
        {
        }

        /// <summary>
        /// Происходит после окончания вычислений.
        /// </summary>
        public event EvalAction onEval;

        /// <summary>
        /// Определяет наличие в наборе параметров, который может быть принят арифметическим выражением, искомого элемента. 
        /// </summary>
        /// <param name="param">
        /// Набор параметров.
        /// </param>
        /// <param name="value">
        /// Искомый элемент.
        /// </param>
        /// <returns>
        /// Возвращает значение <see langword="true"/>, если элемент найден; в противном случае - значение <see langword="false"/>.
        /// </returns>
        public bool ParamContainsElement(ParamWizard param, NuLib.EquImage value)
        {
            // Scans from the end, so later definitions are checked first. A match needs the same
            // type and text, and the same arity unless the parameter has no argument list.
            for (int i = param.pars.Length - 1; i >= 0; i--)
            {
                if (param.pars[i].type == value.Type && param.pars[i].equ == value.Text)
                {
                    if (param.pars[i].var == null || param.pars[i].var.Length == value.ChildCount)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Осуществляет выполнение вычислений над арифметическим выражением, представленным в виде набора элементов типа <see cref="T:
        /// NuLib.EquImage"/>.
        /// </summary>
        /// <param name="value">
        /// Тип вычислений.
        /// </param>
        /// <param name="v">
        /// Объект, предоставляющий сведения об арифметическом выражении.
        /// </param>
        /// <param name="param">
        /// Набор параметров.
        /// </param>
        /// <returns>
        /// Возвращает значение <see langword="true"/>, если вычисление успешно завершено; в противном случае - значение <see
        /// langword="false"/>.
        /// </returns>
        internal bool CalculationMath(CalculateType value, MathControl v, ParamWizard param)
        {
            NuLib.EquImage[] res = null, img;
            // Only the expression part is evaluated; the last element, the = or — marker, is left
            // out by localizing from the index before it.
            img = NuLib.OPZAlg.Localizer(v.IMG, v.IMG.Length - 1)[0].arr;

            dec = new Decision(v);
            v.ErrorText = "";

            switch (value)
            {
                case CalculateType.Numeric:
                    // The global fraction mode is overridden for this control and restored
                    // afterwards.
                    torronex.FractionType saveOldFractionSaveMode = torronex.LangSelection.fraction_ISO;
                    if (v.fraction_type != torronex.FractionType.NoMode)
                        torronex.LangSelection.fraction_ISO = v.fraction_type;
                    try
                    {
                        res = dec.NumericCalculation(img, param);
                        v.ShowResult(img, res, value);
                        // This return skips the restore on line 345, so after a successful numeric
                        // result the control's fraction mode stays global.
                        return true;
                    }
                    catch (ControlException ex1)
                    {
                        // ControlException carries its own position and element, so the error is
                        // marked on the element that failed.
                        v.dec_errorprovider_nu(ex1, ex1.Position, ex1.Element);
                    }
                    catch (Exception ex)
                    {
                        v.ShowError(ex, img, param, value);
                    }                    
                    torronex.LangSelection.fraction_ISO = saveOldFractionSaveMode;
                    break;
                case CalculateType.Symbolic:
                    try
                    {
                        res = dec.SymbolicEI(img, param);
                        v.ShowResult(img, res, value);
                        return true;
                    }
                    catch (ControlException ex1)
                    {
                        v.dec_errorprovider_nu(ex1, ex1.Position, ex1.Element);
                        break;
                    }
                    catch (Exception ex)
                    {
                        v.ShowError(ex, img, param, value);
                        break;
                    }
            }
            return false;
        }

        internal void CalculationPlot(PlotControl v, ParamWizard param)
        {
            // If the plot was already evaluated and there are no pending prefs, the renderer's
            // current view is saved so it can be applied again after Reset.
            if(v.math.InDate && !v.prefs)
            {
                v.rotate_x = v.ren.rotate_x;
                v.rotate_y = v.ren.rotate_y;
                v.rotate_z = v.ren.rotate_z;

                v.scale_x = v.ren.scale_x;
                v.scale_y = v.ren.scale_y;
                v.scale_z = v.ren.scale_z;

                v.transpose_x = v.ren.transpose_x;
                v.transpose_y = v.ren.transpose_y;
                v.transpose_z = v.ren.transpose_z;

                v.prefs = true;
            }

            dec = new Decision(v);
            try
            {
                // Plot2D keeps x unbound; other plot types keep x and y as free variables.
                dec.img = dec.Common(dec.img, param, (v.PType != PlotType.Plot2D ? new NuLib.EquImage[] { new NuLib.EquImage("x", NuLib.EquType.Variable),
                    new NuLib.EquImage("y", NuLib.EquType.Variable) } : new NuLib.EquImage[] { new NuLib.EquImage("x", NuLib.EquType.Variable) }));
                v.math.values = dec.values;
            }
            catch (Exception err)
            {
                if (err.InnerException != null)
                {
                    // The inner exception message holds the failing element index as text; errors
                    // on the free x variable itself are not reported.
                    int epos = Convert.ToInt32(err.InnerException.Message);
                    if (dec.img[epos].Text != "x" || dec.img[epos].Type != NuLib.EquType.Variable)
                    {
                        v.math.dec_errorprovider_nu(err, epos, dec.img[epos]);
                    }
                }
            }
            // Reset clears the view, which is why the transform was saved before it.
            v.Reset();            

            if (v.ren.PType == PlotType.Plot3D)
            {
                try
                {
                    v.ren.v3d = v.FunctionLoader3D(param, dec);
                }
                catch (System.Threading.ThreadAbortException)
                {
                    v.dec_errorprovider_nu(new torronex.SSException(torronex.Error.EvalStoped), -1, null);
                }
                catch (ControlException ex1)
                {
                    v.dec_errorprovider_nu(ex1, ex1.Position, ex1.Element);
                }
                catch
                {
                }

                if (v.prefs)
                {
                    // The order is scale, transpose, then rotate; a plot with no saved view gets
                    // the default rotation instead.
                    v.ren.Scale(v.scale_x, v.scale_y, v.scale_z);
                    v.ren.Transpose(v.transpose_x, v.transpose_y, v.transpose_z);
                    v.ren.Rotate(v.rotate_x, v.rotate_y, v.rotate_z);
                    v.prefs = false;
                }
                else
                    v.ren.Rotate(-100, 10, -2);
            }

            if (v.ren.PType == PlotType.Plot2D)
            {
                if (v.prefs)
                {
                    v.ren.Transpose(v.transpose_x, v.transpose_y, v.transpose_z);
                    v.ren.Scale(v.scale_x, v.scale_y, v.scale_z);
                    v.prefs = false;
                }

                try
                {
                    v.ren.v2d = v.FunctionLoader2D(param, dec);
                }
                catch (System.Threading.ThreadAbortException)
                {
                    v.dec_errorprovider_nu(new torronex.SSException(torronex.Error.EvalStoped), -1, null);
                }
                catch (ControlException ex1)
                {
                    v.dec_errorprovider_nu(ex1, ex1.Position, ex1.Element);
                }
                catch
                {
                }
            }

            // The order is rebuild, then actualize, mark as evaluated, and repaint.
            v.ren.Refresh();
            v.ren.Actualize();
            v.InDate = true;
            v.RePainter();
        }

        internal void Definition(MathControl v, ParamWizard param)
        {
            NuLib.EquImage[] calc = null;
            torronex.FractionType saveOldFractionSaveMode = torronex.LangSelection.fraction_ISO;
            v.values = null;
            v.ErrorText = "";
            if (v.fraction_type != torronex.FractionType.NoMode)
                torronex.LangSelection.fraction_ISO = v.fraction_type;

            try
            {
                dec = new Decision(v);
                calc = dec.Common(v.IMG, param);
                v.values = dec.values;
                if (calc != null && calc.Length > 0)
                    new NuLib.Equation().Calculate(calc).ToEI();
            }
            catch (System.Threading.ThreadAbortException)
            {
                v.dec_errorprovider_nu(new torronex.SSException(torronex.Error.EvalStoped), -1, null);
            }
            catch (ControlException ex1)
            {
                v.dec_errorprovider_nu(ex1, ex1.Position, ex1.Element);
            }
            catch (Exception ex)
            {
                // An undefined variable is reported only if it is not one of the definition's own
                // argument names. Function parameters like f(x) may leave x undefined on purpose.
                if (ex is NuLib.VariableNotDefinedException && v.values != null && v.values.pars != null && calc != null)
                {
                    bool def = true;
                    for (int i = v.values.pars.Length - 1; i >= 0 && def != false; i--)
                    {
                        if (v.values.pars[i].var == null)
                            continue;
                        for (int j = v.values.pars[i].var.Length - 1; j >= 0 && def != false; j--)
                        {
                            if (v.values.pars[i].var[j] == ((NuLib.VariableNotDefinedException)ex).Variable)
                                def = false;
                        }
                    }
                    if (def && ex.InnerException != null)
                    {
                        int epos = Convert.ToInt32(ex.InnerException.Message);
                        v.dec_errorprovider_nu(ex, epos, calc[epos]);
                    }
                }
                else if (ex.Message != null)
                {
                    v.dec_errorprovider_nu(ex, -1, null);
                }
            }
            // The block is marked evaluated even after an error, and the fraction mode is always
            // restored here.
            v.InDate = true;
            torronex.LangSelection.fraction_ISO = saveOldFractionSaveMode;
        }

        /// <summary>
        /// Collects parameters only from evaluated math blocks above index; since blocks are
        /// scanned in order, a later definition of the same name comes after an earlier one.
        /// </summary>
        public ParamWizard GetPreviouslyDefinedParams(int index)
        {
            System.Collections.ArrayList list = new System.Collections.ArrayList();
            MathControl value;
            for (int i = 0; i < index; i++)
            {
                if (controls[i] is MathControl)
                {
                    value = (MathControl)controls[i];
                    if (value.values != null && value.Evaluate)
                    {
                        for (int j = 0; j < value.values.pars.Length; j++)
                        {
                            list.Add(new Parametr(value.values.pars[j].equ, value.values.pars[j].ans, value.values.pars[j].var, value.values.pars[j].type));
                        }
                    }
                }
            }
            return new ParamWizard((Parametr[])list.ToArray(typeof(Parametr)));
        }

        public void ReEvaluate()
        {
            CalculateType tipRasch = CalculateType.Numeric;
            MathControl v = null;
            // Blocks are evaluated top to bottom, each seeing only definitions above it; a block
            // that is both a definition and an equation is treated as a definition.
            for (int i = startIndex; i <= endIndex; i++)
            {
                if( ( controls[i] is MathControl ) && ( (MathControl)controls[i] ).Evaluate == true )
                {
                    v = (MathControl)controls[i];
                    if (DoINeedToBeRecalculated(v, EquCheckType.OnlyDefinitions))
                    {
                        v.SetEvaluationState(true);
                        Definition(v, GetPreviouslyDefinedParams(i));
                        v.SetEvaluationState(false);
                    }
                    else if (DoINeedToBeRecalculated(v, EquCheckType.OnlyEquals))
                    {
                        // The last element chooses the mode: = gives numeric, — gives symbolic,
                        // and anything else is skipped.
                        if (v.IMG[v.IMG.Length - 1].Text == "=")
                            tipRasch = CalculateType.Numeric;
                        else if (v.IMG[v.IMG.Length - 1].Text == "—")
                            tipRasch = CalculateType.Symbolic;
                        else
                            continue;
                        v.SetEvaluationState(true);
                        CalculationMath(tipRasch, v, GetPreviouslyDefinedParams(i));
                        v.SetEvaluationState(false);
                    }
                }
                else if( ( controls[i] is PlotControl ) && ( (PlotControl)controls[i] ).Evaluate )
                {
                    v = ( (PlotControl)controls[i] ).math;
                    v.SetEvaluationState(true);
                    CalculationPlot((PlotControl)controls[i], GetPreviouslyDefinedParams(i));
                    v.SetEvaluationState(false);
                }
            }

            if (onEval != null)
                onEval("finished");
        }

        public static bool DoINeedToBeRecalculated(CommonControl value, EquCheckType type)
        {
            if( value is PlotControl && ( (PlotControl)value ).Evaluate )
            {
                // A plot counts as an equation but never as a definition.
                return type != EquCheckType.OnlyDefinitions;
            }
            else if (value is MathControl && ((MathControl)value).Evaluate)
            {
                MathControl mc = (MathControl)value;
                NuLib.EquImage[] arr;

                if (type == EquCheckType.OnlyDefinitions)
                    arr = new NuLib.EquImage[] { new NuLib.EquImage(":", NuLib.EquType.Operator, 2), new NuLib.EquImage("←", NuLib.EquType.Operator, 2) };
                else if(type == EquCheckType.OnlyEquals)
                    arr = new NuLib.EquImage[] { new NuLib.EquImage("=", NuLib.EquType.Operator, 2), new NuLib.EquImage("—", NuLib.EquType.Operator, 2) };
                else
                    arr = new NuLib.EquImage[] { new NuLib.EquImage(":", NuLib.EquType.Operator, 2), new NuLib.EquImage("←", NuLib.EquType.Operator, 2), new NuLib.EquImage("=", NuLib.EquType.Operator, 2), new NuLib.EquImage("—", NuLib.EquType.Operator, 2) };

                // The block qualifies if it contains any of the binary operators for the chosen
                // check type.
                if (mc.IndexOf(arr) != -1)
                    return true;
            }
            return false;
        }        
    }
}
