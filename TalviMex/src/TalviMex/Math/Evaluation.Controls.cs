using System;
using System.Collections.Generic;
using TalviMex.Control;
using TalviMex.Manager;

namespace TalviMex.Math
{
    /// <summary>
    /// Описывает поведение, совершаемое при обработке заметки, а также события, возникающие при этом.    
    /// </summary>    
    internal sealed partial class Evaluation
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
        /// Набор элементов управления рабочего листа (the same list as Regions). The evaluation runs
        /// from StartIndex to EndIndex of it.
        /// </summary>
        public List<CommonControl> Controls
        {
            get { return Regions; }
            set { Regions = value; }
        }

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
        public bool ParamContainsElement(Definition[] param, Term value)
        {
            // Scans from the end, so later definitions are checked first. A match needs the same
            // type (function or variable) and text, and the same arity.
            for (int i = param.Length - 1; i >= 0; i--)
            {
                if ((param[i].IsFunction ? TermType.Function : TermType.Variable) == value.Type && param[i].Name == value.Text)
                {
                    if (param[i].Variables.Length == value.ChildCount)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Осуществляет выполнение вычислений над арифметическим выражением, представленным в виде набора элементов типа <see cref="T:
        /// TalviMex.Manager.Term"/>.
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
        internal bool CalculationMath(CalculateType value, MathControl v, Store param)
        {
            Term[] res = null, img;
            // Only the expression part is evaluated: the left operand of the = or — marker (the
            // result, the units and the closing "@" come after it).
            int index = Expression.IndexOf(v.Terms, new Term[] { new Term("=", TermType.Operator, 2), new Term("—", TermType.Operator, 2) });
            img = Expression.Localizer(v.Terms, index)[0];

            v.ErrorText = "";

            switch (value)
            {
                case CalculateType.Numeric:
                    // The control's own fraction mode, when it has one, is used instead of the
                    // global one; it is set on this evaluation's Store only.
                    if (v.fraction_type != FractionsType.Undefined)
                        param.FractionsTypeNumeric = v.fraction_type;
                    try
                    {
                        // The result is written with the region's decimal places and exponent
                        // threshold (its context menu sets them) and the fraction mode in force.
                        res = Decision.NumericCalculation(img, ref param).obj.ToTerms(v.DecimalPlaces, v.ExponentialThreshold, param.FractionsTypeNumeric, false);
                        v.ShowResult(img, res, value);
                        return true;
                    }
                    catch (RegionException ex1)
                    {
                        // RegionException carries its own position and element, so the error is
                        // marked on the element that failed.
                        v.dec_errorprovider_nu(ex1, ex1.Position, ex1.Element);
                    }
                    catch (Exception ex)
                    {
                        v.ShowError(ex, img, param.Shared.ToArray(), value);
                    }                    
                    break;
                case CalculateType.Symbolic:
                    try
                    {
                        res = Decision.SymbolicCalculation(img, ref param);
                        v.ShowResult(img, res, value);
                        return true;
                    }
                    catch (RegionException ex1)
                    {
                        v.dec_errorprovider_nu(ex1, ex1.Position, ex1.Element);
                        break;
                    }
                    catch (Exception ex)
                    {
                        v.ShowError(ex, img, param.Shared.ToArray(), value);
                        break;
                    }
            }
            return false;
        }

        internal void CalculationPlot(PlotControl v, Store param)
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

            // The plot's formula is evaluated by FunctionLoader2D/3D, with x (and y) left free.
            // Reset clears the view, which is why the transform was saved before it.
            v.Reset();            

            if (v.ren.PType == PlotType.Plot3D)
            {
                try
                {
                    v.ren.v3d = v.FunctionLoader3D(param);
                }
                catch (System.Threading.ThreadAbortException)
                {
                    v.dec_errorprovider_nu(new EvaluationException(Errors.ProcessingInterruptedByUser), -1, null);
                }
                catch (RegionException ex1)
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
                    v.ren.v2d = v.FunctionLoader2D(param);
                }
                catch (System.Threading.ThreadAbortException)
                {
                    v.dec_errorprovider_nu(new EvaluationException(Errors.ProcessingInterruptedByUser), -1, null);
                }
                catch (RegionException ex1)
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

        internal void CalculationDefinition(MathControl v, Store param)
        {
            Term[] calc = null;
            v.values = null;
            v.ErrorText = "";
            if (v.fraction_type != FractionsType.Undefined)
                param.FractionsTypeNumeric = v.fraction_type;
            // The control's optimization says how far the answer of a definition is worked out.
            param.Optimization = v.Optimize;

            try
            {
                // Preprocessing registers the definitions in param; the ones this control made
                // are the local ones.
                calc = Decision.Preprocessing(v.Terms, ref param);
                v.values = param.Local.ToArray();
                // The value is worked out once, so that an error in it is shown on the control.
                if (calc != null && calc.Length > 0)
                    Numeric.Expression.Calculate(calc, param);
            }
            catch (System.Threading.ThreadAbortException)
            {
                v.dec_errorprovider_nu(new EvaluationException(Errors.ProcessingInterruptedByUser), -1, null);
            }
            catch (RegionException ex1)
            {
                v.dec_errorprovider_nu(ex1, ex1.Position, ex1.Element);
            }
            catch (Exception ex)
            {
                // An undefined variable is reported only if it is not one of the definition's own
                // argument names. Function parameters like f(x) may leave x undefined on purpose.
                if (ex is Numeric.VariableNotDefinedException && v.values != null && calc != null)
                {
                    bool def = true;
                    for (int i = v.values.Length - 1; i >= 0 && def != false; i--)
                    {
                        for (int j = v.values[i].Variables.Length - 1; j >= 0 && def != false; j--)
                        {
                            if (v.values[i].Variables[j].Text == ((Numeric.VariableNotDefinedException)ex).Variable)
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
            // The block is marked evaluated even after an error.
            v.InDate = true;
        }

        public void ReEvaluate()
        {
            CalculateType tipRasch = CalculateType.Numeric;
            MathControl v = null;
            // Blocks are evaluated top to bottom, each seeing only definitions above it; a block
            // that is both a definition and an equation is treated as a definition.
            for (int i = StartIndex; i <= EndIndex && i < Controls.Count; i++)
            {
                if( ( Controls[i] is MathControl ) && ( (MathControl)Controls[i] ).Evaluate == true )
                {
                    v = (MathControl)Controls[i];
                    if (DoINeedToBeRecalculated(v, EquCheckType.OnlyDefinitions))
                    {
                        v.SetEvaluationState(true);
                        CalculationDefinition(v, GetPreviouslyDefinedParams(i));
                        v.SetEvaluationState(false);
                    }
                    else if (DoINeedToBeRecalculated(v, EquCheckType.OnlyEquals))
                    {
                        // The = or — marker chooses the mode: = gives numeric, — gives symbolic.
                        int mode = -1;
                        Expression.IndexOf(v.Terms, new Term[] { new Term("=", TermType.Operator, 2), new Term("—", TermType.Operator, 2) }, ref mode);
                        if (mode == 0)
                            tipRasch = CalculateType.Numeric;
                        else if (mode == 1)
                            tipRasch = CalculateType.Symbolic;
                        else
                            continue;
                        v.SetEvaluationState(true);
                        CalculationMath(tipRasch, v, GetPreviouslyDefinedParams(i));
                        v.SetEvaluationState(false);
                    }
                }
                else if( ( Controls[i] is PlotControl ) && ( (PlotControl)Controls[i] ).Evaluate )
                {
                    v = ( (PlotControl)Controls[i] ).math;
                    v.SetEvaluationState(true);
                    CalculationPlot((PlotControl)Controls[i], GetPreviouslyDefinedParams(i));
                    v.SetEvaluationState(false);
                }
            }

            // Regions of plugins (RegionEvaluable) are evaluated after the controls; this also
            // raises onEvaluation("finished").
            ReEvaluateRegions();
        }

        public static bool DoINeedToBeRecalculated(CommonControl value, EquCheckType type)
        {
            if( ( value is PlotControl && ( (PlotControl)value ).Evaluate ) || value is PlotRegion )
            {
                // A plot (PlotControl, or a plot plugin's PlotRegion) counts as an equation but
                // never as a definition.
                return type != EquCheckType.OnlyDefinitions;
            }
            else if (value is MathControl && ((MathControl)value).Evaluate)
            {
                MathControl mc = (MathControl)value;
                Term[] arr;

                if (type == EquCheckType.OnlyDefinitions)
                    arr = new Term[] { new Term(":", TermType.Operator, 2), new Term("←", TermType.Operator, 2) };
                else if(type == EquCheckType.OnlyEquals)
                    arr = new Term[] { new Term("=", TermType.Operator, 2), new Term("—", TermType.Operator, 2) };
                else
                    arr = new Term[] { new Term(":", TermType.Operator, 2), new Term("←", TermType.Operator, 2), new Term("=", TermType.Operator, 2), new Term("—", TermType.Operator, 2) };

                // The block qualifies if it contains any of the binary operators for the chosen
                // check type.
                if (Expression.IndexOf(mc.Terms, arr) != -1)
                    return true;
            }
            return false;
        }        
    }
}
