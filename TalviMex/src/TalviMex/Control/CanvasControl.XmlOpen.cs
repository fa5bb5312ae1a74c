/*
 * Builds the canvas from an XML document read from a stream, turning each region element into a
 * control placed through ElementCreater. The reader walks the document once: processing
 * instructions are checked for a version, a settings element fills page state, metadata,
 * calculation globals and a dependency check that may ask the user whether to go on, and each
 * region element reads its position and style attributes before its child element (math, plot,
 * text, area, a plugin region or picture) creates the control. The global font height and colour
 * array are overwritten before each control is made and restored in the finally block. The
 * variables n and cn let several text elements in one region share a single TextControl. History
 * caching starts only for a non-outside load, while ContinueHistory and ReCalc run on every exit
 * path, including early returns and exceptions.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

using System.Xml;



using TalviMex.Manager;

namespace TalviMex.Control
{
    /// <summary>
    /// A panel with math objects.
    /// </summary>
    public sealed partial class CanvasControl : System.Windows.Forms.Control
    {
        // Methods =============================

        public bool OpenXML(Stream stream, bool outside, bool infoOnly)
        {
            // When outside is false, history caching starts here, every control is offset by the
            // current MousePlace and is left selected. When outside is true, positions are taken
            // as they stand, nothing is selected and MousePlace is reset to the origin after
            // loading.
            if (!outside)
            {
                this.StartCacheHistory();
            }

            // The font height and colour array are global and are changed for each control created
            // below, so the values from before the load are kept here and put back in the finally
            // block.
            int old_font_height = GlobalParams.FontHeight;

            Color[] old_Colors = GlobalParams.ControlColors;

            // The reader is declared outside the try so that the finally block can close it on
            // every exit, including the early returns inside the loop.
            XmlTextReader reader = null; ;
            try
            {
                // Set at the start of each region to controls.Count, so it marks the index that
                // region began at and is compared with cn to tell whether this region has already
                // produced a control.
                int n = -1;         // реальное
                // Holds the index returned by the most recent ElementCreater call, or -1 before
                // any control is created. When it equals n, the current region's text elements
                // reuse that control instead of creating another.
                int cn = -1;        // курсор
                // Starts from the global setting and may be replaced by the functions value in the
                // calculation settings, then is passed to every ReadMathExpressionFromXML call in
                // the regions.
                int funtions_type = GlobalParams.FunctionsType;
                // Remembers the name of the last element opened inside settings, metadata or
                // calculation, so that a following text node knows which field its value belongs
                // to.
                string t = "";
                Ybar.Refresh();
                Xbar.Refresh();
                // The reader is built directly over the caller's stream, and closing it in the
                // finally block closes that stream as well.
                reader = new XmlTextReader(stream);
                // With no resolver, external references such as DTDs or external entities are not
                // fetched while the document is read.
                reader.XmlResolver = null;
                // This first Read consumes the document's first node before the loop starts, and
                // each loop pass then reads the next node.
                reader.Read();
                while (reader.Read())
                {
                    // Scans consecutive processing instructions for one containing the word
                    // version. Instructions without it are stepped over with Read until a
                    // different kind of node is reached.
                    while (reader.NodeType == XmlNodeType.ProcessingInstruction)
                    {
                        if (reader.Value.IndexOf("version") != -1)
                        {
                            string[] values = reader.Value.Split('"');
                            // Splitting on the double quote and taking the second-to-last piece
                            // picks the last quoted value. For an instruction text of
                            // version="0.50" the pieces are version=, 0.50 and an empty string, so
                            // ver is 0.50.
                            String ver = values[values.Length - 2];
                            string[] mas_ver = ver.Split(new char[2] { '.', ',' });
                            // The major and minor parts are split on a point or a comma. For 0.50
                            // both tests hold (0 <= 0 and 50 <= 50), so the load stops; 0.51 or
                            // 1.0 pass through. A version with no separator makes the index 1
                            // lookup throw, and the catch block reports it.
                            if (Convert.ToInt16(mas_ver[0]) <= 0 && Convert.ToInt16(mas_ver[1]) <= 50)
                            {
                                // Returning here still runs the finally block, so the globals are
                                // restored, history continues and ReCalc runs even though nothing
                                // was loaded.
                                reader.Close();
                                return false;
                            }
                            // Once a version instruction has been accepted the scan ends without
                            // reading further, so the node after it is handled by the code below.
                            break;
                        }
                        reader.Read();
                    }
                    // MoveToContent skips whitespace, comments and processing instructions, so the
                    // name tests below see the next element, end element or text.
                    reader.MoveToContent();
                    // The settings section is read to its closing tag. Every nested section is
                    // read by its own inner loop that stops at that section's end tag.
                    if (reader.NodeType == XmlNodeType.Element && reader.Name.ToLower() == "settings")
                    {
                        while (reader.Read())
                        {
                            reader.MoveToContent();
                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                // Only the element name is stored at this point; the value is
                                // taken from the text node that follows it.
                                t = reader.Name.ToLower();
                            }
                            else if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower() == "settings")
                            {
                                // With infoOnly the method returns as soon as settings end, before
                                // any region is read and before CanvasResizer and Sort run; the
                                // finally block still restores state and calls ReCalc.
                                if (infoOnly)
                                {
                                    return true;
                                }
                                break;
                            }
                            else if (reader.NodeType == XmlNodeType.Text)
                            {
                                if (t == "editable")
                                {
                                    // Convert.ToBoolean accepts true or false in any letter case.
                                    // Any other text throws, and the catch block turns that into a
                                    // message and a false result.
                                    this.pageState = (Convert.ToBoolean(reader.Value)) ?
                                        CanvasEditStatus.Editable : CanvasEditStatus.ReadOnly;
                                }
                                else if (t == "home")
                                {
                                    this.homeFile = reader.Value;
                                }
                                else if (t == "back")
                                {
                                    this.backFile = reader.Value;
                                }
                            }

                            // This is tested after the chain above, so it runs on the same pass
                            // that just set t from a metadata start tag, and the inner loop then
                            // takes over reading until the matching end tag.
                            if (t == "metadata" && reader.NodeType == XmlNodeType.Element)
                            {
                                // The lang attribute has to be read while the reader still sits on
                                // the metadata element, because the inner loop moves it onward.
                                String lang = reader.GetAttribute("lang");

                                // A fresh info object is made for each metadata element. Fields
                                // whose tags are missing keep the values CanvasInfo starts with.
                                CanvasInfo c_info = new CanvasInfo();
                                while (reader.Read())
                                {
                                    reader.MoveToContent();
                                    if (reader.NodeType == XmlNodeType.Element)
                                    {
                                        t = reader.Name.ToLower();
                                    }
                                    else if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower() == "metadata")
                                    {
                                        break;
                                    }
                                    else if (reader.NodeType == XmlNodeType.Text)
                                    {
                                        if (t == "title")
                                        {
                                            c_info.Title = reader.Value;
                                        }
                                        else if (t == "author")
                                        {
                                            c_info.Author = reader.Value;
                                        }
                                        else if (t == "translator")
                                        {
                                            c_info.Translator = reader.Value;
                                        }
                                        else if (t == "description")
                                        {
                                            c_info.Description = reader.Value;
                                        }
                                        else if (t == "company")
                                        {
                                            c_info.Company = reader.Value;
                                        }
                                        else if (t == "keywords")
                                        {
                                            c_info.Keywords = reader.Value;
                                        }
                                    }
                                }
                                // Metadata without a lang attribute is stored under the default
                                // key. For example, lang="rus" is stored as RUS, and a missing
                                // lang is stored as ENG.
                                if (string.IsNullOrEmpty(lang))
                                {
                                    lang = "eng";
                                }
                                // The key is upper-cased before the add, so eng and ENG in a file
                                // refer to the same entry.
                                this.canvasInfo.Add(lang.ToUpper(), c_info);
                            }
                            else if (t == "calculation" && reader.NodeType == XmlNodeType.Element)
                            {
                                // Reads calculation settings until its end tag, using t in the
                                // same way as the outer settings loop.
                                while (reader.Read())
                                {
                                    reader.MoveToContent();
                                    if (reader.NodeType == XmlNodeType.Element)
                                    {
                                        t = reader.Name.ToLower();
                                    }
                                    else if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower() == "calculation")
                                    {
                                        break;
                                    }
                                    else if (reader.NodeType == XmlNodeType.Text)
                                    {
                                        if (t == "functions")
                                        {
                                            // The functions type stays local and is passed to each
                                            // expression reader. Precision, angle, fractions and
                                            // recalculation, by contrast, go straight into the globals and are
                                            // not restored afterwards.
                                            funtions_type = Convert.ToInt32(reader.Value);
                                        }
                                        else if (t == "precision")
                                        {
                                            // Convert.ToInt32 needs whole-number text; a value
                                            // such as 2.5 throws and ends the load through the
                                            // catch block.
                                            GlobalParams.DecimalPlaces = Convert.ToInt32(reader.Value);
                                        }
                                        else if (t == "angle")
                                        {
                                            // Only the two exact lower-case words change the angle
                                            // mode; any other text leaves the current global
                                            // setting as it is.
                                            switch (reader.Value)
                                            {
                                                case "degrees":
                                                    GlobalParams.AnglesTypeMath = AnglesType.Degrees;
                                                    break;

                                                case "radians":
                                                    GlobalParams.AnglesTypeMath = AnglesType.Radians;
                                                    break;
                                            }
                                        }
                                        else if (t == "fractions")
                                        {
                                            // As with angle, unknown words are ignored and the
                                            // current fractions mode is kept.
                                            switch (reader.Value)
                                            {
                                                case "decimal":
                                                    GlobalParams.FractionsTypeNumeric = FractionsType.Decimal;
                                                    break;
                                                case "fraction":
                                                    GlobalParams.FractionsTypeNumeric = FractionsType.Fraction;
                                                    break;
                                                case "auto":
                                                    GlobalParams.FractionsTypeNumeric = FractionsType.Auto;
                                                    break;
                                            }
                                        }
                                        else if (t == "recalculation")
                                        {
                                            // Any text other than a true or false word throws here
                                            // and is reported by the catch block.
                                            GlobalParams.IsAutoReCalc = Convert.ToBoolean(reader.Value);
                                        }
                                    }
                                }
                            }
                            else if (t == "dependences" && reader.NodeType == XmlNodeType.Element)
                            {
                                // Problems found across all assembly elements are collected first,
                                // so the user sees them together in one question instead of one
                                // dialog per assembly.
                                List<string> warnings = new List<string>();

                                // Keeps only the part after the last directory separator. With the
                                // separator / and selfFile docs/a.xml the result is a.xml; with no
                                // separator, LastIndexOf gives -1, so the whole string is used.
                                string fileName = selfFile.Substring(selfFile.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                                while (reader.Read())
                                {
                                    reader.MoveToContent();
                                    if (reader.NodeType == XmlNodeType.Element)
                                    {
                                        // Only assembly elements are looked at; their name,
                                        // version and guid attributes are read straight from the
                                        // start tag, and child content is ignored.
                                        if (reader.Name.ToLower() == "assembly")
                                        {
                                            String name = reader.GetAttribute("name");
                                            // The Version and Guid constructors throw on a missing
                                            // or badly formed attribute, which ends the whole load
                                            // through the catch block.
                                            Version version = new Version(reader.GetAttribute("version"));
                                            Guid guid = new Guid(reader.GetAttribute("guid"));

                                            // An assembly whose guid matches the program's own is
                                            // checked against the program version. Version
                                            // compares part by part, so 2.1 counts as newer than
                                            // 2.0.5.
                                            if (GlobalParams.Info.PublicGuid == guid)    // основные плагины
                                            {
                                                if (version > GlobalParams.Info.Version) // новая версия
                                                {
                                                    warnings.Add(string.Format(
                                                        EvaluationException.GetErrorText(Errors.FileRequiresNewerProgram), fileName, name, version.ToString())); // exeVersion
                                                }
                                            }
                                            else
                                            {
                                                bool assemblyFound = false;
                                                // Other guids are looked up among the loaded
                                                // plugins. The first match ends the search, and a
                                                // warning is added only when the file names a newer
                                                // version than that plugin has.
                                                foreach (PluginInfo plugin_info in GlobalParams.Plugins)
                                                {
                                                    if (guid == plugin_info.Info.PublicGuid)  // сборка найдена
                                                    {
                                                        assemblyFound = true;
                                                        if (version > plugin_info.Info.Version)
                                                        {
                                                            warnings.Add(string.Format(
                                                                EvaluationException.GetErrorText(Errors.FileRequiresNewerPlugin), fileName, name, version.ToString())); // pluginVersion
                                                        }
                                                        break;
                                                    }
                                                }
                                                // A guid that matches neither the program nor any
                                                // plugin adds its own warning, which also includes
                                                // the guid.
                                                if (!assemblyFound)
                                                {
                                                    warnings.Add(string.Format(
                                                        EvaluationException.GetErrorText(Errors.FileRequiresForPlugin), fileName, name, version.ToString(), guid.ToString()));
                                                }
                                            }
                                        }
                                    }
                                    else if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower() == "dependences")
                                    {
                                        break;
                                    }
                                }

                                // The message is the heading line, one tab-indented line per
                                // warning, and then a closing question.
                                if (warnings.Count > 0)
                                {
                                    string message = string.Format(EvaluationException.GetErrorText(Errors.AlertsOccuredOnFileOpen), fileName) + "\n";
                                    for (int i = 0; i < warnings.Count; ++i)
                                    {
                                        message += "\t" + warnings[i] + "\n";
                                    }
                                    message += string.Format(EvaluationException.GetErrorText(Errors.FileCanBeOpenedWithErrors), fileName);
                                    // The second button, No, is the default, so pressing Enter
                                    // cancels the load. Answering Yes goes on reading the rest of
                                    // the settings.
                                    if (MessageBox.Show(message, GlobalParams.Info.Title + " " +GlobalParams.Info.Version.ToString(), 
                                        MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.No)
                                    {
                                        // Leaving here still runs the finally block, so any
                                        // controls already added stay in place and the canvas is
                                        // recalculated.
                                        return false;
                                    }
                                }
                            }
                        }
                    }
                    else if (reader.NodeType == XmlNodeType.Element && reader.Name.ToLower() == "region")
                    {
                        // Recorded before anything in this region is created, so the text branch
                        // can see whether this region has already made a control.
                        n = controls.Count;

                        // These values are reset for every region. The style and geometry fields
                        // come from the region's attributes, and the plot fields are filled only
                        // by a plot element.
                        int font_size = 10;
                        int color = 0;
                        int background_color = 0;
                        int left = 0;
                        int top = 0;
                        int width = 0;
                        int height = 0;

                        double scale_x = 1.0;
                        double scale_y = 1.0;
                        double scale_z = 1.0;
                        int rotate_x = 0;
                        int rotate_y = 0;
                        int rotate_z = 0;
                        int transpose_x = 0;
                        int transpose_y = 0;
                        int transpose_z = 0;

                        bool border = false;

                        // Positions in the file are in grid units and become pixels here. If
                        // ctrlSize were 8, left="3" would give 24. Convert.ToInt32 turns a missing
                        // attribute (null) into 0.
                        left = Convert.ToInt32(reader.GetAttribute("left")) * ctrlSize;
                        top = Convert.ToInt32(reader.GetAttribute("top")) * ctrlSize;
                        if (!string.IsNullOrEmpty(reader.GetAttribute("font-size")))
                        {
                            // The file's standard decimal symbol is swapped for the system one
                            // before parsing, but Int16 parsing still needs a whole number; a
                            // missing or empty font-size falls back to 10.
                            font_size = Convert.ToInt16(reader.GetAttribute("font-size").Replace(GlobalParams.DecimalSymbolStandard, GlobalParams.DecimalSymbolSystem));
                        }
                        else
                        {
                            font_size = 10;
                        }
                        if (!string.IsNullOrEmpty(reader.GetAttribute("color")))
                        {
                            // The colour text is turned into an ARGB integer here, and
                            // Color.FromArgb turns it back into a colour when the control is
                            // created. Without the attribute the value stays 0.
                            color = GlobalParams.WebColorToColor(reader.GetAttribute("color"));
                        }
                        if (!string.IsNullOrEmpty(reader.GetAttribute("background-color")))
                        {
                            background_color = GlobalParams.WebColorToColor(reader.GetAttribute("background-color"));
                        }
                        // A missing width becomes 0, while height below has no such check and
                        // relies on Convert.ToInt32 giving 0 for null.
                        if (!string.IsNullOrEmpty(reader.GetAttribute("width")))
                        {
                            width = Convert.ToInt32(reader.GetAttribute("width")) * ctrlSize;
                        }
                        else
                        {
                            width = 0;
                        }
                        height = Convert.ToInt32(reader.GetAttribute("height")) * ctrlSize;
                        string str_border = reader.GetAttribute("border");
                        if (!string.IsNullOrEmpty(str_border))
                        {
                            // Border stays false unless the attribute is present, and non-boolean
                            // text throws.
                            border = Convert.ToBoolean(str_border);
                        }


                        // Fixed here for the whole region, so the pixel offsets above are added to
                        // the same point for every control the region creates.
                        Point mousePlace = (outside) ? new Point(0, 0) : this.MousePlace;



                        // Reads the region's children until its end tag. Each branch below reads
                        // its own element fully, so the next pass starts after it.
                        while (reader.Read())
                        {
                            reader.MoveToContent();
                            if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "region")
                            {
                                // At the end of a region whose control is a TextControl created or
                                // reused within that region, SetCurrentText is called once after
                                // all its text elements have been applied.
                                if (cn == n && cn != -1 && controls.Count > cn && controls[cn] is TextControl)
                                {
                                    TextControl tc = (TextControl)controls[cn];
                                    tc.SetCurrentText();
                                }
                                break;
                            }

                            // Math and plot share the attribute defaults and the expression
                            // reading. Plot-only attributes are read just for plot, and
                            // fraction-type just for math.
                            if (reader.NodeType == XmlNodeType.Element && (reader.Name.ToLower() == "math" || reader.Name.ToLower() == "plot") )
                            {

                                bool isMath = true;
                                if (reader.Name == "plot")
                                {
                                    isMath = false;
                                }

                                // Evaluation is on by default. The string is converted only when
                                // the control is built, so an invalid word throws at that point.
                                string s_evaluate = reader.GetAttribute("evaluate");
                                if (string.IsNullOrEmpty(s_evaluate))
                                {
                                    s_evaluate = "true";
                                }
                                string s_optimize = reader.GetAttribute("optimize");
                                // A missing attribute or true becomes 1 and false becomes 0. Any
                                // other text is kept and must be a number, because it is later
                                // converted to an int and cast to OptimizationType.
                                if (string.IsNullOrEmpty(s_optimize) || s_optimize.ToLower() == "true")
                                {
                                    s_optimize = "1";
                                }
                                else if (s_optimize.ToLower() == "false")
                                {
                                    s_optimize = "0";
                                }
                                string s_error = reader.GetAttribute("error");
                                // The value -1 marks that no error was stored; any other value is
                                // cast to Errors and its text is looked up.
                                if (string.IsNullOrEmpty(s_error))
                                {
                                    s_error = "-1";
                                }

                                // A plot without a type or render attribute, or with an
                                // unrecognised value, is a 2D plot drawn with points.
                                PlotType plotType = PlotType.Plot2D; 
                                RenderType renderType = RenderType.Points;

                                FractionsType fraction_type = FractionsType.Undefined;

                                if (!isMath)
                                {
                                    switch (reader.GetAttribute("type"))
                                    {
                                        case "2d":
                                            plotType = PlotType.Plot2D;
                                            break;
                                        case "3d":
                                            plotType = PlotType.Plot3D;
                                            break;
                                        default:
                                            break;
                                    }
                                    switch (reader.GetAttribute("render"))
                                    {
                                        case "points":
                                            renderType = RenderType.Points;
                                            break;
                                        case "lines":
                                            renderType = RenderType.Lines;
                                            break;
                                        default:
                                            break;
                                    }

                                    // Commas and the standard decimal symbol are both turned into
                                    // the system symbol before parsing. If the system symbol is a
                                    // point, 1,5 becomes 1.5 and parses as one and a half.
                                    scale_x = Convert.ToDouble(reader.GetAttribute("scale_x")
                                        .Replace(',', GlobalParams.DecimalSymbolSystem)
                                        .Replace(GlobalParams.DecimalSymbolStandard, GlobalParams.DecimalSymbolSystem));
                                    // A zero x scale is treated as no saved view: scale_x becomes
                                    // 1 and the remaining scale, rotation and translation
                                    // attributes are not read, so they keep the region defaults of
                                    // 1 and 0.
                                    if (scale_x == 0)
                                    {
                                        scale_x = 1.0;
                                    }
                                    else
                                    {
                                        // These attributes are read only when scale_x is not zero.
                                        // Rotation and translation are parsed as whole numbers
                                        // after the same decimal-symbol swap.
                                        scale_y = Convert.ToDouble(reader.GetAttribute("scale_y").Replace(',', GlobalParams.DecimalSymbolSystem).Replace(GlobalParams.DecimalSymbolStandard, GlobalParams.DecimalSymbolSystem));
                                        scale_z = Convert.ToDouble(reader.GetAttribute("scale_z").Replace(',', GlobalParams.DecimalSymbolSystem).Replace(GlobalParams.DecimalSymbolStandard, GlobalParams.DecimalSymbolSystem));
                                        rotate_x = Convert.ToInt32(reader.GetAttribute("rotate_x").Replace(',', GlobalParams.DecimalSymbolSystem).Replace(GlobalParams.DecimalSymbolStandard, GlobalParams.DecimalSymbolSystem));
                                        rotate_y = Convert.ToInt32(reader.GetAttribute("rotate_y").Replace(',', GlobalParams.DecimalSymbolSystem).Replace(GlobalParams.DecimalSymbolStandard, GlobalParams.DecimalSymbolSystem));
                                        rotate_z = Convert.ToInt32(reader.GetAttribute("rotate_z").Replace(',', GlobalParams.DecimalSymbolSystem).Replace(GlobalParams.DecimalSymbolStandard, GlobalParams.DecimalSymbolSystem));
                                        transpose_x = Convert.ToInt32(reader.GetAttribute("transpose_x").Replace(',', GlobalParams.DecimalSymbolSystem).Replace(GlobalParams.DecimalSymbolStandard, GlobalParams.DecimalSymbolSystem));
                                        transpose_y = Convert.ToInt32(reader.GetAttribute("transpose_y").Replace(',', GlobalParams.DecimalSymbolSystem).Replace(GlobalParams.DecimalSymbolStandard, GlobalParams.DecimalSymbolSystem));
                                        transpose_z = Convert.ToInt32(reader.GetAttribute("transpose_z").Replace(',', GlobalParams.DecimalSymbolSystem).Replace(GlobalParams.DecimalSymbolStandard, GlobalParams.DecimalSymbolSystem));
                                    }
                                }
                                else
                                {
                                    // Only math elements carry a fraction mode of their own; plots
                                    // always use FractionsType.Undefined.
                                    switch (reader.GetAttribute("fraction-type"))
                                    {
                                        // "none" maps to Decimal. A missing or unknown attribute
                                        // leaves FractionsType.Undefined.
                                        case "none":
                                            fraction_type = FractionsType.Decimal;
                                            break;
                                        case "fraction":
                                            fraction_type = FractionsType.Fraction;
                                            break;
                                        case "auto":
                                            fraction_type = FractionsType.Auto;
                                            break;
                                    }
                                }

                                // The reader fills data as it goes, and it is used only when the
                                // returned list is empty.
                                CanvasControl.MathExpressionData data = new CanvasControl.MathExpressionData();
                                List<Term> mathExpr = ReadMathExpressionFromXML(reader, funtions_type, ref data);
                                // An empty list means the expression was stored as separate parts.
                                // Input terms come first, then the result terms and an operator
                                // term chosen by calculateType.
                                if (mathExpr.Count == 0)
                                {
                                    mathExpr = data.input;
                                    if (data.result.Count > 0)
                                    {
                                        // For example, input [x] with numeric result [4] becomes
                                        // [x, 4, =]. A symbolic result gets — as its operator, and
                                        // any other calculateType appends nothing after the input.
                                        switch (data.calculateType)
                                        {
                                            case CalculateType.Numeric:
                                                mathExpr.AddRange(data.result);
                                                mathExpr.Add(new Term("=", TermType.Operator, 2));
                                                break;

                                            case CalculateType.Symbolic:
                                                mathExpr.AddRange(data.result);
                                                mathExpr.Add(new Term("—", TermType.Operator, 2));
                                                break;
                                        }
                                        // Contract terms and their @ operator are added only when
                                        // there is a result, so for the numeric example with
                                        // contract [c] the list ends [x, 4, =, c, @].
                                        if (data.contract.Count > 0)
                                        {
                                            mathExpr.AddRange(data.contract);
                                            mathExpr.Add(new Term("@", TermType.Operator, 2));
                                        }
                                    }
                                } 


                                // The globals are set before the control is constructed, so
                                // anything the new control reads from them matches this region;
                                // they go back to the saved values in the finally block.
                                GlobalParams.FontHeight = font_size;
                                // Only slots 0 and 2 take the region's colour and background;
                                // slots 1, 3 and 4 keep the current global values.
                                Color[] _colors2 = { Color.FromArgb(color), GlobalParams.ControlColors[1], Color.FromArgb(background_color), 
                                                       GlobalParams.ControlColors[3], GlobalParams.ControlColors[4]};
                                GlobalParams.ControlColors = _colors2;
                                if (isMath)
                                {
                                    // The control's flags and size are set before ElementCreater
                                    // places it, and its terms are set after; RePainter then draws
                                    // it with all values in place.
                                    MathControl m = new MathControl();
                                    {
                                        m.Evaluate = Convert.ToBoolean(s_evaluate);
                                        m.Optimize = (OptimizationType)Convert.ToInt32(s_optimize);
                                        // A stored error code is restored together with its
                                        // message text, so the error is shown without evaluating
                                        // again.
                                        if (s_error != "-1")
                                        {
                                            m.errorId = (Errors)Convert.ToInt32(s_error);
                                            m.ErrorText = EvaluationException.GetErrorText(m.errorId);
                                        }

                                        m.fraction_type = fraction_type;

                                        m.Size = new Size(width, height);
                                        m.Border = border;

                                        // The returned index goes into cn, which the end-of-region
                                        // check and any later text element in this region compare
                                        // against n.
                                        cn = ElementCreater(m, new Point(left + mousePlace.X, top + mousePlace.Y), true, false, false, !outside);
                                        m.Terms = mathExpr.ToArray();
                                        // Controls from a non-outside load stay selected together.
                                        m.Selected = (!outside) ? true : false;
                                        m.RePainter();
                                    }
                                }
                                else
                                {
                                    // The expression belongs to the plot's inner math control,
                                    // while the view settings belong to the plot itself.
                                    PlotControl p = new PlotControl();
                                    {
                                        p.Evaluate = Convert.ToBoolean(s_evaluate);
                                        if (s_error != "-1")
                                        {
                                            p.errorId = (Errors)Convert.ToInt32(s_error);
                                            p.ErrorText = EvaluationException.GetErrorText(p.errorId);
                                        }
                                        p.Size = new Size(width, height);
                                        p.Border = border;

                                        cn = ElementCreater(p, new Point(left + mousePlace.X, top + mousePlace.Y), true, false, false, !outside);
                                        p.math.Terms = mathExpr.ToArray();
                                        p.RType = renderType;
                                        p.PType = plotType;
                                        p.math.Focused = false;

                                        p.scale_x = scale_x;
                                        p.scale_y = scale_y;
                                        p.scale_z = scale_z;
                                        p.rotate_x = rotate_x;
                                        p.rotate_y = rotate_y;
                                        p.rotate_z = rotate_z;
                                        p.transpose_x = transpose_x;
                                        p.transpose_y = transpose_y;
                                        p.transpose_z = transpose_z;
                                        // prefs is set before Reset, and the renderer is then
                                        // refreshed, brought up to date and repainted in that
                                        // order, after all scale, rotation and translation values
                                        // are in place.
                                        p.prefs = true;
                                        p.Selected = (!outside) ? true : false;
                                        p.Reset();
                                        p.ren.Refresh();
                                        p.ren.Actualize();
                                        p.ren.RePainter();
                                    }
                                }
                            }

                            else if (reader.NodeType == XmlNodeType.Element && reader.Name.ToLower() == "text")
                            {
                                // чтение текста

                                string text = "";
                                string href = "";
                                string font_name = "";
                                bool bold = false;
                                bool underline = false;
                                bool italic = false;
                                bool builtIn = false;

                                string s_lang = reader.GetAttribute("lang");
                                if (string.IsNullOrEmpty(s_lang))
                                {
                                    s_lang = GlobalParams.CurLang3Letter;
                                }
                                s_lang = s_lang.ToUpper();

                                // Reads p start tags and text nodes until the closing text tag.
                                while (reader.Read())
                                {
                                    reader.MoveToContent();

                                    // Formatting flags carry over between p elements: an attribute
                                    // that is missing on a later p leaves the earlier value in
                                    // place.
                                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "p")
                                    {
                                        if (!string.IsNullOrEmpty(reader.GetAttribute("bold")))
                                        {
                                            bold = Convert.ToBoolean(reader.GetAttribute("bold"));
                                        }
                                        if (!string.IsNullOrEmpty(reader.GetAttribute("underline")))
                                        {
                                            underline = Convert.ToBoolean(reader.GetAttribute("underline"));
                                        }
                                        if (!string.IsNullOrEmpty(reader.GetAttribute("italic")))
                                        {
                                            italic = Convert.ToBoolean(reader.GetAttribute("italic"));
                                        }
                                        if (!string.IsNullOrEmpty(reader.GetAttribute("font-name")))
                                        {
                                            font_name = reader.GetAttribute("font-name");
                                        }
                                        if (!string.IsNullOrEmpty(reader.GetAttribute("href")))
                                        {
                                            href = reader.GetAttribute("href");
                                        }
                                        // The build-in attribute is read only when the p element
                                        // has exactly three attributes, and once set to true it
                                        // stays true for later p elements.
                                        if (reader.AttributeCount == 3)
                                        {
                                            builtIn = Convert.ToBoolean(reader.GetAttribute("build-in"));
                                        }
                                    }
                                    else if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "text")
                                    {
                                        break;
                                    }

                                    // Each text node replaces text, so when there are several only
                                    // the last one is applied to the control.
                                    if (reader.NodeType == XmlNodeType.Text)
                                    {
                                        if (builtIn)
                                        {
                                            // For built-in text the node holds an index into the
                                            // shared string table, and the string at that index is
                                            // used as the text.
                                            text = GlobalParams.StringsMathBookContent[Convert.ToInt32(reader.Value)];
                                        }
                                        else
                                        {
                                            text = reader.Value;
                                        }
                                    }
                                }
                                GlobalParams.FontHeight = font_size;
                                Color[] _colors2 = { Color.FromArgb(color), GlobalParams.ControlColors[1], Color.FromArgb(background_color), 
                                                       GlobalParams.ControlColors[3], GlobalParams.ControlColors[4]};
                                GlobalParams.ControlColors = _colors2;
                                TextControl text_control;
                                // When the last control created is at index n, this region has
                                // already made one, and the text is applied to that same control.
                                if (n == cn)
                                {
                                    text_control = (TextControl)controls[cn];
                                }
                                else
                                {
                                    text_control = new TextControl();
                                    text_control.Size = new Size(width, height);
                                    text_control.Border = border;
                                    // A new text control uses the region's size, border and offset
                                    // position.
                                    cn = ElementCreater(text_control, new Point(left + mousePlace.X, top + mousePlace.Y), true, false, false, !outside);
                                }

                                // The text is stored under the upper-cased language code, which
                                // falls back to the current interface language when lang is
                                // missing.
                                text_control.SetText(text, s_lang);
                                text_control.FontName = font_name;
                                text_control.link = href;
                                text_control.Bold = bold;
                                text_control.Underline = underline;
                                text_control.Italic = italic;
                                text_control.Selected = (!outside) ? true : false;
                                text_control.RePainter();
                            }
                            else if (reader.NodeType == XmlNodeType.Element && reader.Name.ToLower() == "area")
                            {

                                // Convert.ToBoolean gives false for a missing attribute, so
                                // single, is-collapsed and show-icon all default to false.
                                bool single = Convert.ToBoolean(reader.GetAttribute("single"));

                                bool collapsed = false;
                                collapsed = Convert.ToBoolean(reader.GetAttribute("is-collapsed"));

                                string areaName = reader.GetAttribute("name");
                                bool showName = true;
                                showName = Convert.ToBoolean(reader.GetAttribute("show-name"));

                                GlobalParams.FontHeight = font_size;
                                Color[] _colors2 = { Color.FromArgb(color), GlobalParams.ControlColors[1], Color.FromArgb(background_color), 
                                                       GlobalParams.ControlColors[3], GlobalParams.ControlColors[4]};
                                GlobalParams.ControlColors = _colors2;

                                AreaControl a = new AreaControl();
                                {
                                    a.collapsed = collapsed;
                                    a.Single = single;
                                    a.top = Convert.ToBoolean(reader.GetAttribute("show-icon"));
                                    // Areas use a fixed size and ignore the region's width and
                                    // height.
                                    a.Size = new Size(150, 17);
                                    a.Border = border;
                                    // An area is always placed at the left edge; only its vertical
                                    // position comes from the region and the mouse offset.
                                    cn = ElementCreater(a, new Point(0, top + mousePlace.Y), true, false, false, !outside);
                                    a.Selected = (!outside) ? true : false;
                                    a.RePainter();
                                }
                            }
                            // A plugin region (SaveToXML names its element after the plugin's file) reads its
                            // own content; a picture of the picture plugin reads the built-in picture's raw too.
                            else if (reader.NodeType == XmlNodeType.Element && CustomRegionPlugins.Exists(info => info.Enabled && AssemblyFileName(info.Plugin) == reader.Name.ToLower()))
                            {
                                // This test comes before the picture branch, so an enabled plugin
                                // whose assembly file name matches an element name takes that
                                // element first.
                                GlobalParams.FontHeight = font_size;
                                GlobalParams.ControlColors = new Color[] { Color.FromArgb(color), GlobalParams.ControlColors[1], Color.FromArgb(background_color), GlobalParams.ControlColors[3], GlobalParams.ControlColors[4] };
                                // Find repeats the same test as the condition, so it returns the
                                // plugin that matched above, and CreateNew gives a fresh region
                                // control.
                                CommonControl region = ((IPluginCustomRegion)CustomRegionPlugins.Find(info => info.Enabled && AssemblyFileName(info.Plugin) == reader.Name.ToLower()).Plugin).CreateNew();
                                region.Size = new Size(width, height);
                                region.Border = border;
                                cn = ElementCreater(region, new Point(left + mousePlace.X, top + mousePlace.Y), true, false, false, !outside);
                                // The control is placed before it reads its own content; FromXml
                                // gets the reader at the plugin element and a new parsing context.
                                region.FromXml(reader, new FileParsingContext());
                                region.Selected = !outside;
                                region.RePainter();
                            }
                            else if (reader.NodeType == XmlNodeType.Element && reader.Name.ToLower() == "picture")
                            {
                                // Starts empty and is replaced only by decoded bmp or png data, so
                                // a picture without such raw data loads from an empty stream.
                                MemoryStream m = new MemoryStream();
                                while (reader.Read())
                                {
                                    reader.MoveToContent();
                                    // ReadBinHex is called in 50-byte chunks until the reader is
                                    // no longer on the raw element, which happens after the whole
                                    // hex content has been read.
                                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "raw")
                                    {
                                        string format = reader.GetAttribute("format");
                                        Stack s = new Stack();
                                        int i = 0;
                                        byte[] buf = new byte[50];
                                        do
                                        {
                                            i = reader.ReadBinHex(buf, 0, 50);
                                            for (int j = 0; j < i; j++)
                                            {
                                                s.Push(buf[j]);
                                            }
                                        } while (reader.Name == "raw");
                                        // Stack.ToArray returns items in last-pushed-first order,
                                        // so the copy writes them back to front. For pushed bytes
                                        // 1, 2, 3 the array is [3, 2, 1], and arr becomes [1, 2,
                                        // 3].
                                        Object[] a = s.ToArray();
                                        byte[] arr = new byte[a.Length];
                                        for (int j = 0; j < a.Length; j++)
                                        {
                                            arr[a.Length - j - 1] = (byte)(a[j]);
                                        }
                                        // Data in any other format is decoded but thrown away, and
                                        // the control is given the empty stream.
                                        if (format == "bmp" || format == "png")
                                        {
                                            MemoryStream st_new = new MemoryStream(arr.Length);
                                            st_new.Write(arr, 0, arr.Length);
                                            m = st_new;
                                        }
                                    }
                                    else if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "picture")
                                    {
                                        break;
                                    }
                                }
                                GlobalParams.FontHeight = font_size;
                                Color[] _colors2 = { Color.FromArgb(color), GlobalParams.ControlColors[1], Color.FromArgb(background_color), 
                                                       GlobalParams.ControlColors[3], GlobalParams.ControlColors[4]};
                                GlobalParams.ControlColors = _colors2;
                                PictureControl p = new PictureControl();
                                p.Border = border;
                                cn = ElementCreater(p, new Point(left + mousePlace.X, top + mousePlace.Y), true, false, false, !outside);
                                // The image is loaded after the control is placed, and the stream
                                // is closed right after loading.
                                p.LoadImageFromStream(m);
                                m.Close();
                                p.Selected = (!outside) ? true : false;
                                p.RePainter();
                            }
                        }
                    }
                }
                // Runs once after every region has been read, so the canvas size is worked out
                // from all the new controls together, and then the controls are sorted.
                CanvasResizer();
                controls.Sort();
                if (outside)
                {
                    // Only the outside case resets the mouse position; a normal load leaves it
                    // where the offsets were taken from.
                    this.MousePlace = new Point(0, 0);
                }
            }
            catch (Exception e)
            {
                // Any exception from parsing, conversion or control creation ends the load with a
                // message box and false. Controls created before the failure stay on the canvas.
                MessageBox.Show(e.Message, GlobalParams.Info.Title);
                return false;
            }
            finally
            {
                // Runs on every exit, including the early returns, so the global font height and
                // colours always return to their values from before the load.
                GlobalParams.FontHeight = old_font_height;
                GlobalParams.ControlColors = old_Colors;

                reader.Close();
                // History is continued as a control-add step and the canvas recalculated even when
                // the load failed or was cancelled.
                ContinueHistory(UnReDoType.ControlAdd);
                ReCalc();
            }

            // Reached only when the whole document was read without a cancel, a version rejection
            // or an exception.
            return true;
        }
    }
}
