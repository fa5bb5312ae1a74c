/*
 * Serializes the canvas to XML and opens a worksheet file. SaveToXML writes a "regions" root. When
 * outside is true it first writes a settings block with edit state, per-language metadata,
 * calculation options and assembly dependences, then one region per control. Otherwise it writes
 * only the selected controls, placed relative to the selection's top-left corner. Math and plot
 * regions split their term list into input, contract and result, and WriteMathExpressionToXML
 * emits each term. ElementCreater subscribes a control's events and can add, sort, focus and
 * record it. OpenXML(string) checks the file, opens it through the Stream overload, and on success
 * records the file's directory.
 */
#region Using directives
using System;
using System.IO;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Text;
using System.Xml;
using System.Resources;

using TalviMex.Manager;
using TalviMex.Math;
using TalviMex.Math.Numeric;
using Expression = TalviMex.Manager.Expression;
#endregion

namespace TalviMex.Control
{
    public sealed partial class CanvasControl : System.Windows.Forms.Control
    {
        #region Methods

        /// <summary>
        /// Process document saving
        /// </summary>
        public void SaveToXML(System.IO.Stream stream, bool outside)
        {
            // The writer wraps the caller's stream and is only flushed at the end, never closed.
            // The caller keeps ownership of the stream, and it stays open after the method
            // returns.
            XmlTextWriter writer = new XmlTextWriter(stream, Encoding.UTF8);
            writer.Formatting = Formatting.Indented;
            // Passing true writes standalone="yes" in the XML declaration.
            writer.WriteStartDocument(true);
            // The processing instruction stamps the file with the program's title and version. It
            // is written ahead of the root element.
            writer.WriteProcessingInstruction("application", string.Concat("progid=\"", GlobalParams.Info.Title, "\" version=\"", GlobalParams.Info.Version.ToString(), "\""));
            writer.WriteStartElement("regions");
            // A true outside value means a whole-document save: settings are written and every
            // control becomes a region. A false value means only selected controls are written,
            // with no settings.
            if (outside)
            {
                writer.WriteStartElement("settings");
                #region editable
                // The value is "true" unless pageState is ReadOnly.
                writer.WriteElementString("editable", (pageState != CanvasEditStatus.ReadOnly).ToString().ToLower());
                #endregion
                #region metadata
                // Languages are visited from last to first, so metadata elements appear in reverse
                // order of AvailableLanguages. Column 0 holds the language code, which is the key
                // into canvasInfo. Languages without an entry produce no element.
                for (int i = GlobalParams.AvailableLanguages.GetLength(0) - 1; i >= 0; i--)
                {
                    string lang = GlobalParams.AvailableLanguages[i, 0];
                    if (canvasInfo.ContainsKey(lang))
                    {
                        CanvasInfo info = (CanvasInfo)canvasInfo[lang];
                        writer.WriteStartElement("metadata");
                        writer.WriteAttributeString("lang", lang.ToLower());
                        // Each field is written only when non-empty, so an info with all fields
                        // empty yields a bare metadata element carrying only its lang attribute.
                        if (!string.IsNullOrEmpty(info.Title)) writer.WriteElementString("title", info.Title);
                        if (!string.IsNullOrEmpty(info.Author)) writer.WriteElementString("author", info.Author);
                        if (!string.IsNullOrEmpty(info.Translator)) writer.WriteElementString("translator", info.Translator);
                        if (!string.IsNullOrEmpty(info.Description)) writer.WriteElementString("description", info.Description);
                        if (!string.IsNullOrEmpty(info.Company)) writer.WriteElementString("company", info.Company);
                        if (!string.IsNullOrEmpty(info.Keywords)) writer.WriteElementString("keywords", info.Keywords);
                        writer.WriteEndElement();
                    }
                }
                #endregion
                #region calculation
                writer.WriteStartElement("calculation");
                writer.WriteElementString("functions", GlobalParams.FunctionsType.ToString());
                writer.WriteElementString("precision", GlobalParams.DecimalPlaces.ToString());
                // Only Degrees maps to "degrees"; every other AnglesType value is saved as
                // "radians".
                writer.WriteElementString("angle", (GlobalParams.AnglesTypeMath == AnglesType.Degrees ? "degrees" : "radians"));
                // Auto and Fraction keep their names and every other value is written as
                // "decimal". The region-level fraction-type attribute uses "none" for the decimal
                // case instead.
                writer.WriteElementString("fractions", GlobalParams.FractionsTypeNumeric == FractionsType.Auto ? "auto" : GlobalParams.FractionsTypeNumeric == FractionsType.Fraction ? "fraction" : "decimal");
                writer.WriteElementString("recalculation", GlobalParams.IsAutoReCalc.ToString().ToLower());
                writer.WriteEndElement();
                #endregion
                #region dependences
                writer.WriteStartElement("dependences");
                // The first assembly entry always describes the application itself, ahead of any
                // plugin dependences.
                writer.WriteStartElement("assembly");
                writer.WriteAttributeString("name", GlobalParams.Info.Title);
                writer.WriteAttributeString("version", GlobalParams.Info.Version.ToString());
                writer.WriteAttributeString("guid", GlobalParams.Info.PublicGuid.ToString());
                writer.WriteEndElement();
                // Only MathControl instances contribute dependences. List.Contains removes
                // duplicates by equality, so an assembly used by several regions is listed once.
                List<AssemblyInfo> dependences = new List<AssemblyInfo>();
                for (int x = controls.Count - 1; x >= 0; x--)
                {
                    if (controls[x] is MathControl)
                    {
                        MathControl mc = (MathControl)controls[x];
                        for (int y = mc.dependences.Count - 1; y >= 0; y--) if (!dependences.Contains(mc.dependences[y])) dependences.Add(mc.dependences[y]);
                    }
                }
                foreach (AssemblyInfo dependence in dependences)
                {
                    writer.WriteStartElement("assembly");
                    writer.WriteAttributeString("name", dependence.Title);
                    writer.WriteAttributeString("version", dependence.Version.ToString());
                    writer.WriteAttributeString("guid", dependence.PublicGuid.ToString());
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                #endregion
                writer.WriteEndElement();
            }
            // A whole-document save keeps the origin at (0,0), so region positions stay absolute.
            Point minLocation = new Point(0, 0);
            if (!outside)
			{
				// Starting at int.MaxValue lets the first selected control set both minimums. With
				// no selection the origin stays (0,0). For example, controls at (40,120) and
				// (80,60) give an origin of (40,60).
				if (selected_controls.Count > 0) minLocation = new Point(int.MaxValue, int.MaxValue);
				for(int i = 0; i < selected_controls.Count; i++) 
				{
					if (selected_controls[i].Location.X < minLocation.X) minLocation.X = selected_controls[i].Location.X;
					if (selected_controls[i].Location.Y < minLocation.Y) minLocation.Y = selected_controls[i].Location.Y;
				}
			}
            // sortID walks every control, while indexID advances only for written regions. Saved
            // ids are therefore contiguous from 0 even when unselected controls are skipped.
            for (int sortID = 0, indexID = 0; sortID < controls.Count; sortID++)
            {
                if (outside || controls[sortID].Selected)
                {
                    CommonControl current = controls[sortID];
					writer.WriteStartElement("region");
					writer.WriteAttributeString("id", Convert.ToString(indexID++));
					// AreaControl regions get only a top coordinate, with no left, width or
					// height.
					if (!(current is AreaControl))
						writer.WriteAttributeString("left", Convert.ToString((current.Location.X - minLocation.X) / ctrlSize));
					writer.WriteAttributeString("top", Convert.ToString((current.Location.Y - minLocation.Y) / ctrlSize));
					if (!(current is AreaControl))
					{
						writer.WriteAttributeString("width", Convert.ToString(current.Size.Width / ctrlSize));
						// A plot's saved height leaves out its embedded math region, adding back 5
						// pixels before dividing. For example, a height of 300 with a math height
						// of 45 gives 260 / ctrlSize.
						writer.WriteAttributeString("height", Convert.ToString(current is PlotControl ? ((current.Size.Height - ((PlotControl)current).math.Size.Height + 5) / ctrlSize) : (current.Size.Height / ctrlSize)));
					}
					// The border attribute appears only when the border is on, so a missing
					// attribute means none.
					if (current.Border) writer.WriteAttributeString("border", current.Border.ToString().ToLower());
                    writer.WriteAttributeString("color", GlobalParams.ColorToWebColor(current.TextColor));
                    writer.WriteAttributeString("background-color", GlobalParams.ColorToWebColor(current.BackColor));
                    if (current is MathControl || current is PlotControl)
                    {
                        // The system decimal separator is replaced with the standard one so the
                        // saved number does not depend on the machine's locale. The same
                        // replacement is used for every floating value below.
                        writer.WriteAttributeString("font-size", current.FontHeight.ToString().Replace(GlobalParams.DecimalSymbolSystem, GlobalParams.DecimalSymbolStandard));
                        Term[] terms;
                        if (current is MathControl)
                        {
                            terms = ((MathControl)current).Terms;
                            #region
                            writer.WriteStartElement("math");
                            // An Undefined fraction type writes no attribute at all, and the
                            // Decimal type is saved as "none".
                            if (((MathControl)current).fraction_type != FractionsType.Undefined)
                            switch (((MathControl)current).fraction_type)
                            {
                                case FractionsType.Auto: writer.WriteAttributeString("fraction-type", "auto"); break;
                                case FractionsType.Fraction: writer.WriteAttributeString("fraction-type", "fraction"); break;
                                case FractionsType.Decimal: writer.WriteAttributeString("fraction-type", "none"); break;
                            }
                            // The evaluate attribute is written only when evaluation is off, so
                            // its absence means true.
                            if (!((MathControl)current).Evaluate)
                                writer.WriteAttributeString("evaluate", ((MathControl)current).Evaluate.ToString().ToLower());
                            // Optimize is written as the integer value of its enum.
                            writer.WriteAttributeString("optimize", ((int)((MathControl)current).Optimize).ToString());
                            // The error code is written as its integer value, and only when the
                            // region holds an error.
                            if (current.errorId != Errors.NoError) writer.WriteAttributeString("error", ((int)current.errorId).ToString());
                            #endregion
                        }
                        else
                        {
                            // A plot's expression comes from its embedded math control.
                            terms = ((PlotControl)current).math.Terms;
                            #region
                            writer.WriteStartElement("plot");
                            // A plot type other than 2D or 3D writes no type attribute; the same
                            // holds for render types other than points or lines.
                            switch (((PlotControl)current).PType)
                            {
                                case PlotType.Plot2D: writer.WriteAttributeString("type", "2d"); break;
                                case PlotType.Plot3D: writer.WriteAttributeString("type", "3d"); break;
                            }
                            switch (((PlotControl)current).RType)
                            {
                                case RenderType.Points: writer.WriteAttributeString("render", "points"); break;
                                case RenderType.Lines: writer.WriteAttributeString("render", "lines"); break;
                            }
                            // The renderer's scale, rotation and translation values for all three
                            // axes are stored so the view can be restored.
                            writer.WriteAttributeString("scale_x", ((PlotControl)current).ren.scale_x.ToString().Replace(GlobalParams.DecimalSymbolSystem, GlobalParams.DecimalSymbolStandard));
                            writer.WriteAttributeString("scale_y", ((PlotControl)current).ren.scale_y.ToString().Replace(GlobalParams.DecimalSymbolSystem, GlobalParams.DecimalSymbolStandard));
                            writer.WriteAttributeString("scale_z", ((PlotControl)current).ren.scale_z.ToString().Replace(GlobalParams.DecimalSymbolSystem, GlobalParams.DecimalSymbolStandard));
                            writer.WriteAttributeString("rotate_x", ((PlotControl)current).ren.rotate_x.ToString().Replace(GlobalParams.DecimalSymbolSystem, GlobalParams.DecimalSymbolStandard));
                            writer.WriteAttributeString("rotate_y", ((PlotControl)current).ren.rotate_y.ToString().Replace(GlobalParams.DecimalSymbolSystem, GlobalParams.DecimalSymbolStandard));
                            writer.WriteAttributeString("rotate_z", ((PlotControl)current).ren.rotate_z.ToString().Replace(GlobalParams.DecimalSymbolSystem, GlobalParams.DecimalSymbolStandard));
                            writer.WriteAttributeString("transpose_x", ((PlotControl)current).ren.transpose_x.ToString().Replace(GlobalParams.DecimalSymbolSystem, GlobalParams.DecimalSymbolStandard));
                            writer.WriteAttributeString("transpose_y", ((PlotControl)current).ren.transpose_y.ToString().Replace(GlobalParams.DecimalSymbolSystem, GlobalParams.DecimalSymbolStandard));
                            writer.WriteAttributeString("transpose_z", ((PlotControl)current).ren.transpose_z.ToString().Replace(GlobalParams.DecimalSymbolSystem, GlobalParams.DecimalSymbolStandard));
                            if (!((PlotControl)current).Evaluate)
                                writer.WriteAttributeString("evaluate", ((PlotControl)current).Evaluate.ToString().ToLower());
                            if (current.errorId != Errors.NoError) writer.WriteAttributeString("error", ((int)current.errorId).ToString());
                            #endregion
                        }
                        #region input | contract | result
                        // The term array must be non-empty, since its last element is read
                        // directly. The last term is the top-level operator, and the "@" check
                        // runs first, so an expression shaped as (input = result) @ contract is
                        // taken apart from the outside in.
                        Term[] contract = new Term[] { };
                        if (terms[terms.Length - 1] == new Term("@", TermType.Operator, 2))
                        {
                            // Localizer is called at the last index and its two parts are used as
                            // left side and contract.
                            Term[][] tmpResult = Expression.Localizer(terms, terms.Length - 1);
                            terms = tmpResult[0];
                            contract = tmpResult[1];
                        }
                        // Ending means the expression has no result part and is written whole as
                        // input.
                        CalculateType evalType = CalculateType.Ending;
                        // A binary "=" at the end selects a numeric result, and a binary "—"
                        // selects a symbolic one.
                        if (terms[terms.Length - 1] == new Term("=", TermType.Operator, 2)) evalType = CalculateType.Numeric;
                        else if (terms[terms.Length - 1] == new Term("—", TermType.Operator, 2)) evalType = CalculateType.Symbolic;
                        Term[] result = new Term[] { };
                        if (evalType != CalculateType.Ending)
                        {
                            Term[][] tmpResult = Expression.Localizer(terms, terms.Length - 1);
                            terms = tmpResult[0];
                            result = tmpResult[1];
                        }
                        writer.WriteStartElement("input");
                        WriteMathExpressionToXML(writer, terms);
                        writer.WriteEndElement();
                        if (contract.Length > 0)
                        {
                            // A contract that is exactly the single operand "#" is not written.
                            if (contract.Length != 1 || contract[0] != new Term("#", TermType.Operand, 0))
                            {
                                writer.WriteStartElement("contract");
                                WriteMathExpressionToXML(writer, contract);
                                writer.WriteEndElement();
                            }
                        }
                        if (result.Length > 0)
                        {
                            writer.WriteStartElement("result");
                            // The action is "numeric" only for the Numeric type; since Ending
                            // yields no result, every other case here is "symbolic".
                            writer.WriteAttributeString("action", (byte)evalType == (byte)CalculateType.Numeric ? "numeric" : "symbolic");
                            WriteMathExpressionToXML(writer, result);
                            writer.WriteEndElement();
                        }
                        #endregion
                        // This closes the math or plot element opened above.
                        writer.WriteEndElement();
                    }
                    else if (current is TextControl)
                    {
                        writer.WriteAttributeString("font-size", current.FontHeight.ToString().Replace(GlobalParams.DecimalSymbolSystem, GlobalParams.DecimalSymbolStandard));
                        TextControl text = (TextControl)current;
                        // Each language with non-empty text gets its own text element holding one
                        // p element. The same bold, underline, italic, link and font attributes
                        // are repeated for every language.
                        for (int i = GlobalParams.AvailableLanguages.GetLength(0) - 1; i >= 0; i--)
                        {
                            string textField = text.GetText(GlobalParams.AvailableLanguages[i, 0]);
                            if (!string.IsNullOrEmpty(textField))
                            {
                                writer.WriteStartElement("text");
                                writer.WriteAttributeString("lang", GlobalParams.AvailableLanguages[i, 0].ToLower());
                                writer.WriteStartElement("p");
                                // Formatting flags are written only when set, so absent attributes
                                // mean false.
                                if (text.Bold) writer.WriteAttributeString("bold", text.Bold.ToString().ToLower());
                                if (text.Underline) writer.WriteAttributeString("underline", text.Underline.ToString().ToLower());
                                if (text.Italic) writer.WriteAttributeString("italic", text.Italic.ToString().ToLower());
                                if (!string.IsNullOrEmpty(text.link)) writer.WriteAttributeString("href", text.link.ToString());
                                if (!string.IsNullOrEmpty(text.FontName)) writer.WriteAttributeString("font-name", text.FontName.ToString());
                                writer.WriteString(textField);
                                writer.WriteEndElement();
                                writer.WriteEndElement();
                            }
                        }
                    }
                    else if (current is AreaControl)
                    {
                        // The area element carries no position besides the top value written on
                        // the region.
                        writer.WriteStartElement("area");
                        // A bar saves its own kind (separator, top bar by its collapse icon) and
                        // collapse; name and show-name are always saved with these fixed values.
                        writer.WriteAttributeString("single", ((AreaControl)current).Single.ToString().ToLower());
                        writer.WriteAttributeString("is-collapsed", ((AreaControl)current).collapsed.ToString().ToLower());
                        writer.WriteAttributeString("show-icon", ((AreaControl)current).top.ToString().ToLower());
                        writer.WriteAttributeString("name", "");
                        writer.WriteAttributeString("show-name", "false");
                        writer.WriteEndElement();
                    }
                    else if (current is PictureControl)
                    {
                        writer.WriteStartElement("picture");
                        writer.WriteStartElement("raw");
                        writer.WriteAttributeString("format", "png");
                        // The image is encoded as PNG in memory first, because WriteBinHex needs
                        // the bytes as one array.
                        MemoryStream image = new MemoryStream();
                        ((PictureControl)current).ExportImage().Save(image, ImageFormat.Png);
                        byte[] data = image.ToArray();
                        // WriteBinHex stores the bytes as hexadecimal text, two characters per
                        // byte.
                        writer.WriteBinHex(data, 0, data.Length);
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                    }
                    else
                    {
                        // A region of a plugin writes its own content in an element named after
                        // the plugin's file, as the worksheet file plugin (008) writes it.
                        writer.WriteStartElement(AssemblyFileName(current));
                        // Each plugin region gets a fresh FileParsingContext.
                        current.ToXml(writer, new FileParsingContext());
                        writer.WriteEndElement();
                    }
                    // This closes the region element opened for every written control.
                    writer.WriteEndElement();
                }
            }
            // This closes the regions root. Flush pushes the writer's buffer into the stream,
            // which is needed because the writer is never closed here.
            writer.WriteEndElement();
            writer.Flush();
        }

        /// <summary>
        /// Writes each term as one "e" element in array order, which is the order a reader must
        /// rebuild them in. Operators and functions also record their child count in args. Operand
        /// and function text in double quotes becomes style "string" with the quotes stripped, and
        /// text starting with an apostrophe becomes style "unit" with the apostrophe stripped.
        /// </summary>
        private void WriteMathExpressionToXML(XmlTextWriter writer, Term[] terms)
        {
            for (int i = 0; i < terms.Length; i++)
            {
                writer.WriteStartElement("e");
                bool stringValue = false, unitValue = false;
                switch (terms[i].Type)
                {
                    case TermType.Operand:
                        writer.WriteAttributeString("type", "operand");
                        // The length check of at least 2 keeps a lone quote character from
                        // counting as both an opening and a closing quote. For example, "abc"
                        // wrapped in quotes is saved as abc.
                        stringValue = !string.IsNullOrEmpty(terms[i].Text) && terms[i].Text.Length >= 2 && terms[i].Text[0] == '\"' && terms[i].Text[terms[i].Text.Length - 1] == '\"';
                        unitValue = !string.IsNullOrEmpty(terms[i].Text) && terms[i].Text.Length >= 1 && terms[i].Text[0] == '\'';
                        break;
                    case TermType.Operator:
                        writer.WriteAttributeString("type", "operator");
                        writer.WriteAttributeString("args", terms[i].ChildCount.ToString());
                        break;
                    case TermType.Function:
                        writer.WriteAttributeString("type", "function");
                        writer.WriteAttributeString("args", terms[i].ChildCount.ToString());
                        stringValue = !string.IsNullOrEmpty(terms[i].Text) && terms[i].Text.Length >= 2 && terms[i].Text[0] == '\"' && terms[i].Text[terms[i].Text.Length - 1] == '\"';
                        unitValue = !string.IsNullOrEmpty(terms[i].Text) && terms[i].Text.Length >= 1 && terms[i].Text[0] == '\'';
                        break;
                    case TermType.Bracket:
                        writer.WriteAttributeString("type", "bracket");
                        break;
                }
                // The string test wins over the unit test. String content is written verbatim,
                // with no decimal-symbol replacement.
                if (stringValue)
                {
                    writer.WriteAttributeString("style", "string");
                    writer.WriteString(terms[i].Text.Substring(1, terms[i].Text.Length - 2));
                }
                else if (unitValue)
                {
                    writer.WriteAttributeString("style", "unit");
                    // A unit such as 'm has its leading apostrophe removed and is saved as m.
                    writer.WriteString(terms[i].Text.Substring(1).Replace(GlobalParams.DecimalSymbol, GlobalParams.DecimalSymbolStandard));
                }
                else writer.WriteString(terms[i].Text.Replace(GlobalParams.DecimalSymbol, GlobalParams.DecimalSymbolStandard));
                writer.WriteEndElement();
            }
        }
        /// <summary>
        /// Subscribes the canvas handlers to the control's events, then optionally adds, sorts,
        /// focuses and records it. Handlers are added on every call, so calling this twice for one
        /// control subscribes them twice. The result is the control's list index, or -1 when it is
        /// unknown.
        /// </summary>
        public int ElementCreater(CommonControl control, Point location, bool addToPage, bool postProcessing, bool makeCurrent, bool addToHistory)
        {
            // When makeCurrent is set, Location is assigned while IsChildControl is true, and the
            // flag is cleared straight after.
            if (makeCurrent) control.IsChildControl = true;
            control.Location = location;
            if (makeCurrent) control.IsChildControl = false;
            control.errorprovider += new ErrorProviderEventHandler(v_errorprovider);
            control.CalculateMe += new CalculateActionEventHandler(v_CalculateMe);
            control.repainting += new RePaintMe(v_repainting);
            control.OnResize += new CommonActionEventHandler(v_OnResize);
            control.OnLinkClick += new CommonActionEventHandler(v_OnLinkClick);
            control.historyChanged += new HistoryChangedEventHandler(v_history);
            control.drawCustomLine += new NeedToDrawCustomLineEventHandler(control_drawCustomLine);
            control.onShowError += new CalculationErrorEvalEventHandler(DoPrepareError);
            control.onShowResult += new CalculationResultEvalEventHandler(Evaluation_onShowResult);
            control.setControlEvaluationState += new ControlEvaluationStateEventHandler(SetEvaluation_onShowResult);
            control.onControlFocusChanged += new ControlFocusChangedEventHandler(v_FocusChanged);
            control.onShowAvailableTermsList += new AvailableTermsListEventHandler(ShowDynamicAssistance);
            // A plugin's region (e.g. a plot) reports its evaluation errors as kernel messages.
            if (control is RegionEvaluable)
                ((RegionEvaluable)control).AddKernelMessage(new KernelMessageEventHandler(v_errorprovider));
            // Only area controls get the collapse-change handler.
            if (control is AreaControl)
            {
                ((AreaControl)control).collapsedChanged += new CollapseStatusEventHandler(v1_collapsedChanged);
            }
            int result = -1;
            if (addToPage)
            {
                controls.Add(control);
                // The new control is last in the list until a sort runs, so its index is Count -
                // 1.
                result = controls.Count - 1;
                CanvasResizer();
            }
            if (postProcessing)
            {
                controls.Sort();
                // Sorting can move the control, so the index found earlier is discarded.
                result = -1;
            }
            if (makeCurrent)
            {
                // IndexOf gives -1 if the control is not in the list, for example when addToPage
                // is false and it was never added.
                result = current = controls.IndexOf(control);
                DeleteRedCross();
            }
            // The undo entry uses current, which was updated above only when makeCurrent is true;
            // otherwise the existing current is recorded.
            if (addToHistory) UndoRedoManager(control, UnReDoType.ControlAdd, current);
            // Focus is set last, after the control is in the list and current points to it.
            if (makeCurrent) control.Focused = true;
            return result;
        }

        /// <summary>
        /// Opens a worksheet from a path through the Stream overload and returns whether it
        /// succeeded. An empty name or a missing file returns false, with a message shown only when
        /// outside is true.
        /// </summary>
        public bool OpenXML(string fileName, bool outside, bool infoOnly)
        {
            if (fileName == "" || !File.Exists(fileName)) 
            {
                if (outside) 
                    System.Windows.Forms.MessageBox.Show(EvaluationException.GetErrorText(Errors.CanNotFindFile) + fileName, GlobalParams.Info.Title);
                return false; 
            }
            // selfFile is set before the file is read, so it keeps the new name even if loading
            // fails.
            selfFile = fileName;
            try
            {
                // The file is opened read-only and closed by the using block whatever the result.
                using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                    if (OpenXML(stream, outside, infoOnly))
                    {
                        localpath = "";
                        // localpath is rebuilt from every path segment except the last, each
                        // followed by the separator. For example, a path docs/a.xml on a
                        // slash-separated system gives docs/.
                        string[] patha = fileName.Split(Path.DirectorySeparatorChar);
                        for (int i = 0; i < patha.Length - 1; i++) localpath += patha[i] + Path.DirectorySeparatorChar;
                    }
                    else return false;
            }
            catch (Exception ex)
            {
                // Any exception from opening or parsing is shown in a message box, whatever the
                // outside value, and the method returns false.
                MessageBox.Show(ex.Message, GlobalParams.Info.Title);
                return false;
            }
            return true;
        }
        #endregion
        #region Properties

        #endregion
    }
}
