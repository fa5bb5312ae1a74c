/*
 * Reads canvas documents from XML streams and adds the controls they describe to this canvas.
 * OpenXML makes one forward pass with an XmlTextReader. A version processing instruction can
 * reject the document, a settings element fills page state, link files, per-language metadata and
 * calculation options, and each region element becomes a math, plot, text, area or picture control
 * placed in ctrlSize units. Before creating each region's control it writes that region's font
 * size and colors into the shared LangSelection fields, and it puts the saved values back after
 * the loop. The OpenXMCD overloads open a file or stream and hand the reader to openerXMCD. Every
 * load ends in a finally block that closes the reader, recalculates and calls
 * ContinueHistory(UnReDoType.ControlAdd).
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Printing;
using System.Collections;
using NuLib;
using torronex;
using SyLib;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using System.Drawing.Drawing2D;

namespace BelreRex
{
    public partial class CanvasControl: Control
    {
        /// <summary>
        /// Returns true when the stream was read to the end, and false when the version check
        /// rejects it or any exception is thrown; an exception's message is shown in a box. outside
        /// selects the placement mode. With true, controls go to their stored coordinates, history
        /// is stopped, nothing is left selected and MousePlace is reset to the origin. With false,
        /// every control is offset by MousePlace, is marked selected, and history is cached
        /// instead.
        /// </summary>
        public bool OpenXML(Stream stream, bool outside)
        {
            // Either branch is paired with the ContinueHistory call in the finally block, which
            // runs on every exit, including the early return after a rejected version.
            if (outside)
            {
                StopHistory();
            }
            else
            {
                StartCacheHistory();
            }
            XmlTextReader reader = null;
            try
            {
                // These shared values are saved because each region overwrites
                // LangSelection.fontsize_ISO and LangSelection.clr before its control is built;
                // they are restored once all regions are read.
                int fontSize = LangSelection.fontsize_ISO;
                // regionPosition is controls.Count when the current region starts, and NewLabelPos
                // is the position returned by the latest ElementCreater call. When the two are
                // equal, the current region has already produced a control, which lets later text
                // elements in the same region reuse one TextControl.
                int regionPosition = -1;
                int NewLabelPos = -1;
                // i is the function-name notation of the document. It starts as the current
                // notation, so function names are translated only if a calculation/functions value
                // sets something different.
                int i = LangSelection.Type_ISO;
                // The last element name seen, in lower case, so that the next text node can be
                // matched to it; settings, metadata and calculation parsing all share it.
                string nodeName = "";
                Color[] clr = LangSelection.clr;
                Ybar.Refresh();
                Xbar.Refresh();

                reader = new XmlTextReader(stream);
                // With no resolver, the reader does not fetch external resources such as DTDs that
                // the document names.
                reader.XmlResolver = null;
                // This Read lands on the first node, and the loop's own Read moves past it before
                // any test, so the very first node is never examined.
                reader.Read();
                while (reader.Read())
                {
                    // Processing instructions are stepped over one by one until one whose value
                    // contains "version" is found; that one decides whether the document is
                    // accepted and then breaks out, leaving the reader on it.
                    while (reader.NodeType == XmlNodeType.ProcessingInstruction) //просмотр версии программы
                    {
                        if (reader.Value.IndexOf("version") != -1)
                        {
                            // Example: the value version="0.45" splits on quotes into "version=",
                            // "0.45" and an empty string, so the second-to-last piece is "0.45". A
                            // value without quotes leaves a single piece, and index -1 throws into
                            // the catch block.
                            string[] vStr = reader.Value.Split(new char[] {'\"'});
                            string version_str = vStr[vStr.Length - 2];
                            // "0.45" splits into "0" and "45". Both limits hold, so the document
                            // is refused, while "0.51" or "1.10" pass. A version with no dot or
                            // comma has no second part, and the index throws.
                            string[] version = version_str.Split(new char[] { '.', ',' });
                            if ((Convert.ToInt16(version[0]) <= 0 && Convert.ToInt16(version[1]) <= 50)) //версия документа
                            {
                                // Returning here still runs the finally block, which closes the
                                // reader again and calls ReCalc and ContinueHistory.
                                reader.Close();
                                return false;
                            }
                            break;
                        }
                        reader.Read();
                    }
                    // MoveToContent skips whitespace, comments and further processing
                    // instructions, so the tests below see an element or end element.
                    reader.MoveToContent();
                    // Names are compared in lower case here, so Settings or SETTINGS also match.
                    if (reader.NodeType == XmlNodeType.Element && reader.Name.ToLower() == "settings")
                    {
                        // A child element only records its name; its value arrives as the
                        // following text node. The loop ends at </settings>, while metadata and
                        // calculation children are checked after each step and read their own
                        // subtree to its end tag.
                        while (reader.Read())
                        {
                            reader.MoveToContent();
                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                nodeName = reader.Name.ToLower();
                            }
                            else
                            {
                                if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower() == "settings")
                                    break;
                                else
                                    if (reader.NodeType == XmlNodeType.Text)
                                    {
                                        if (nodeName == "editable")
                                        {
                                            // The text is parsed by Convert.ToBoolean: "true"
                                            // gives TotallyLocked and "false" gives Editable. Any
                                            // other text throws, and the catch block ends the
                                            // load.
                                            this.pageState = (Convert.ToBoolean(reader.Value)) ? CanvasEditStatus.TotallyLocked : CanvasEditStatus.Editable;
                                        }
                                        else
                                            if (nodeName == "home")
                                            {
                                                // homeFile and backFile keep the raw text of their
                                                // elements; nothing is checked here.
                                                homeFile = reader.Value;
                                            }
                                        else
                                            if (nodeName == "back")
                                            {
                                                backFile = reader.Value;
                                            }
                                    }
                            }

                            //файл свойств
                            if (nodeName == "metadata" && reader.NodeType == XmlNodeType.Element)
                            {
                                // Each metadata element yields one CanvasInfo keyed by its lang
                                // attribute. Text under title, author, description, company and
                                // keywords fills the matching field, and other child names are
                                // ignored.
                                string lang = reader.GetAttribute("lang");
                                CanvasInfo info = new CanvasInfo();
                                while (reader.Read())
                                {
                                    reader.MoveToContent();
                                    if (reader.NodeType == XmlNodeType.Element)
                                    {
                                        nodeName = reader.Name.ToLower();
                                    }
                                    else
                                    {
                                        if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower() == "metadata")
                                            break;
                                        else
                                            if (reader.NodeType == XmlNodeType.Text)
                                            {
                                                if (nodeName == "title")
                                                {
                                                    info.Title = reader.Value;
                                                }
                                                else
                                                    if (nodeName == "author")
                                                    {
                                                        info.Author = reader.Value;
                                                    }
                                                    else
                                                        if (nodeName == "description")
                                                        {
                                                            info.Description = reader.Value;
                                                        }
                                                        else
                                                            if (nodeName == "company")
                                                            {
                                                                info.Company = reader.Value;
                                                            }
                                                            else
                                                                if (nodeName == "keywords")
                                                                {
                                                                    info.Keywords = reader.Value;
                                                                }
                                            }
                                    }
                                }
                                // A missing or empty lang falls back to "eng", which is stored
                                // upper-cased as "ENG"; likewise "rus" would be stored as "RUS".
                                if (string.IsNullOrEmpty(lang))
                                {
                                    lang = "eng";
                                }
                                canvasInfo.Add(lang.ToUpper(), info);
                            }
                            //файл вычислений
                            else
                                if (nodeName == "calculation" && reader.NodeType == XmlNodeType.Element)
                                {
                                    // Calculation values are written straight into shared
                                    // LangSelection fields and, unlike font size and colors, are
                                    // not put back when OpenXML finishes.
                                    while (reader.Read())
                                    {
                                        reader.MoveToContent();
                                        if (reader.NodeType == XmlNodeType.Element)
                                        {
                                            nodeName = reader.Name.ToLower();
                                        }
                                        else
                                        {
                                            if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToLower() == "calculation")
                                                break;
                                            else if (reader.NodeType == XmlNodeType.Text)
                                            {
                                                if (nodeName == "functions")
                                                {
                                                    // The functions value replaces i and later controls
                                                    // how function names inside math and plot elements
                                                    // are translated; non-numeric text throws.
                                                    i = Convert.ToInt32(reader.Value);
                                                }
                                                else
                                                    if (nodeName == "precision")
                                                    {
                                                        // precision must be an integer string;
                                                        // Convert.ToInt32 throws otherwise.
                                                        LangSelection.num_ISO = Convert.ToInt32(reader.Value);
                                                    }
                                                    else
                                                        if (nodeName == "angle")
                                                        {
                                                            // Only "degrees" and "radians" change the angle
                                                            // unit; any other text leaves the current setting as
                                                            // it was.
                                                            switch (reader.Value)
                                                            {
                                                                case "degrees":
                                                                    LangSelection.corner_ISO = CornerType.Degree;
                                                                    break;
                                                                case "radians":
                                                                    LangSelection.corner_ISO = CornerType.Radian;
                                                                    break;
                                                            }
                                                        }
                                                        else
                                                            if (nodeName == "fractions")
                                                            {
                                                                // Only "auto", "fraction" and "decimal" are
                                                                // recognized; other text leaves fraction_ISO
                                                                // unchanged.
                                                                switch (reader.Value)
                                                                {
                                                                    case "auto":
                                                                        LangSelection.fraction_ISO = FractionType.Auto;
                                                                        break;
                                                                    case "fraction":
                                                                        LangSelection.fraction_ISO = FractionType.F;
                                                                        break;
                                                                    case "decimal":
                                                                        LangSelection.fraction_ISO = FractionType.D;
                                                                        break;
                                                                }
                                                            }
                                            }
                                        }
                                    }
                                }
                        }
                    }
                    else
                        if (reader.NodeType == XmlNodeType.Element && reader.Name.ToLower() == "region")
                        {
                            // This is the count before any control of this region is added, which
                            // is compared with NewLabelPos below.
                            regionPosition = controls.Count;
                            // These defaults stay in effect when the region carries fewer than
                            // seven attributes or has no plot transform values.
                            int fSize = 10;
                            int titleColor = 0;
                            int backColor = 0;
                            int Width = 0;
                            int Height = 0;
                            int X = 0;
                            int Y = 0;
                            bool border = false;
                            double scale_x = 1.0;
                            double scale_y = 1.0;
                            double scale_z = 1.0;
                            int rotate_x = 0;
                            int rotate_y = 0;
                            int rotate_z = 0;
                            int transpose_x = 0;
                            int transpose_y = 0;
                            int transpose_z = 0;
                            // left and top are stored in grid units and multiplied by ctrlSize. A
                            // missing attribute reads as null, Convert.ToInt32(null) is 0, and the
                            // control lands at 0. Example: left="4" with a ctrlSize of 5 gives X =
                            // 20.
                            X = Convert.ToInt32(reader.GetAttribute("left")) * ctrlSize;
                            Y = Convert.ToInt32(reader.GetAttribute("top")) * ctrlSize;
                            // Font size and colors are read only when the region has at least
                            // seven attributes; a missing or zero font-size falls back to 10.
                            if (reader.AttributeCount >= 7)
                            {
                                fSize = Convert.ToInt16(reader.GetAttribute("font-size"));
                                if (fSize == 0) fSize = 10;
                                // String2Color yields an int that Color.FromArgb turns into a
                                // Color when the shared palette is rebuilt below.
                                titleColor = String2Color(reader.GetAttribute("color"));
                                backColor = String2Color(reader.GetAttribute("background-color"));
                            }
                            // width and height are scaled by ctrlSize in the same way; a missing
                            // value gives 0.
                            Width = Convert.ToInt32(reader.GetAttribute("width")) * ctrlSize;
                            Height = Convert.ToInt32(reader.GetAttribute("height")) * ctrlSize;
                            // border is optional; a missing or empty attribute leaves it false,
                            // and other text than true/false throws.
                            string attr = reader.GetAttribute("border");
                            if (!string.IsNullOrEmpty(attr))
                            {
                                border = Convert.ToBoolean(attr);
                            }
                            // Every control of this region is offset by MPlace, so only a
                            // non-outside load shifts the stored coordinates.
                            Point MPlace = (outside) ? new Point(0, 0) : MousePlace;
                            // Reads the region's children up to </region>; this end test compares
                            // the name case-sensitively.
                            while (reader.Read())
                            {
                                reader.MoveToContent();
                                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "region")
                                {
                                    // If the latest control belongs to this region and is a
                                    // TextControl, SetCurrentText runs once after all of its text
                                    // elements have been applied. The count test keeps the index
                                    // inside the list.
                                    if (NewLabelPos == regionPosition && NewLabelPos != -1 && controls.Count > NewLabelPos && controls[NewLabelPos] is TextControl)
                                    {
                                        ((TextControl)controls[NewLabelPos]).SetCurrentText();
                                    }
                                    break;
                                }
                                else
                                {
                                    if (reader.NodeType == XmlNodeType.Element)
                                    {
                                        // Math and plot share one reading path; they differ only
                                        // in the attributes read and in the control that is built.
                                        if (reader.Name.ToLower() == "math" || reader.Name.ToLower() == "plot")
                                        {
                                            bool isMath = true;
                                            // isMath turns false only for the exact lowercase name
                                            // "plot".
                                            if (reader.Name == "plot") { isMath = false; }

                                            // evaluate defaults to "true". A missing error becomes
                                            // "-1", the marker tested later for no stored error.
                                            string function_evaluate = reader.GetAttribute("evaluate");
                                            if (string.IsNullOrEmpty(function_evaluate)) { function_evaluate = "true"; }

                                            string function_error = reader.GetAttribute("error");
                                            if (string.IsNullOrEmpty(function_error)) { function_error = "-1"; }

                                            PlotType PType = PlotType.Plot2D;
                                            RenderType RType = RenderType.Points;
                                            FractionType fraction = FractionType.None;
                                            if (!isMath)
                                            {
                                                // An unknown or missing type or render attribute
                                                // keeps Plot2D and Points.
                                                switch (reader.GetAttribute("type"))
                                                {
                                                    case "2d":
                                                        PType = PlotType.Plot2D;
                                                        break;
                                                    case "3d":
                                                        PType = PlotType.Plot3D;
                                                        break;
                                                }

                                                switch (reader.GetAttribute("render"))
                                                {
                                                    case "points":
                                                        RType = RenderType.Points;
                                                        break;
                                                    case "lines":
                                                        RType = RenderType.Lines;
                                                        break;
                                                }

                                                scale_x = Convert.ToDouble(reader.GetAttribute("scale_x").Replace(',', LangSelection.sep).Replace('.', LangSelection.sep));
                                                // A scale_x of 0 counts as unset: it becomes 1, and
                                                // the other scales, rotations and transposes are not
                                                // read, so they keep 1.0 and 0. A nonzero scale_x
                                                // requires all eight remaining attributes.
                                                if (scale_x == 0) scale_x = 1;
                                                else
                                                {
                                                    scale_y = Convert.ToDouble(reader.GetAttribute("scale_y").Replace(',', LangSelection.sep).Replace('.', LangSelection.sep));
                                                    scale_z = Convert.ToDouble(reader.GetAttribute("scale_z").Replace(',', LangSelection.sep).Replace('.', LangSelection.sep));
                                                    // Rotations and transposes are parsed as integers
                                                    // after the same separator replacement, so a value
                                                    // with a fractional part such as "1.5" throws.
                                                    rotate_x = Convert.ToInt32(reader.GetAttribute("rotate_x").Replace(',', LangSelection.sep).Replace('.', LangSelection.sep));
                                                    rotate_y = Convert.ToInt32(reader.GetAttribute("rotate_y").Replace(',', LangSelection.sep).Replace('.', LangSelection.sep));
                                                    rotate_z = Convert.ToInt32(reader.GetAttribute("rotate_z").Replace(',', LangSelection.sep).Replace('.', LangSelection.sep));
                                                    transpose_x = Convert.ToInt32(reader.GetAttribute("transpose_x").Replace(',', LangSelection.sep).Replace('.', LangSelection.sep));
                                                    transpose_y = Convert.ToInt32(reader.GetAttribute("transpose_y").Replace(',', LangSelection.sep).Replace('.', LangSelection.sep));
                                                    transpose_z = Convert.ToInt32(reader.GetAttribute("transpose_z").Replace(',', LangSelection.sep).Replace('.', LangSelection.sep));
                                                }
                                            }
                                            else
                                            {
                                                // fraction-type is read only when the math element
                                                // has exactly one attribute; if evaluate or error is
                                                // also present, fraction stays FractionType.None.
                                                // The text "none" maps to FractionType.D.
                                                if (reader.AttributeCount == 1)
                                                {
                                                    switch (reader.GetAttribute("fraction-type"))
                                                    {
                                                        case "auto":
                                                            fraction = FractionType.Auto;
                                                            break;
                                                        case "fraction":
                                                            fraction = FractionType.F;
                                                            break;
                                                        case "none":
                                                            fraction = FractionType.D;
                                                            break;
                                                    }
                                                }
                                            }
                                            // The formula is a flat run of e elements in document
                                            // order. Each e element sets tagmath and maybe arg,
                                            // and the text node that follows pushes one EquImage.
                                            Stack st = new Stack();
                                            string tagmath = "";
                                            // arg is not reset between e elements, so an e element
                                            // without args keeps the value from the previous one
                                            // that had it.
                                            int arg = 0;
                                            while (reader.Read())
                                            {
                                                reader.MoveToContent();
                                                if (reader.NodeType == XmlNodeType.Element && reader.Name == "e")
                                                {
                                                    tagmath = reader.GetAttribute("type");
                                                    // args is read only when the e element has more than
                                                    // its type attribute.
                                                    if (reader.AttributeCount > 1)
                                                    {
                                                        arg = Convert.ToInt16(reader.GetAttribute("args"));
                                                    }
                                                }
                                                else
                                                    if (reader.NodeType == XmlNodeType.EndElement && (reader.Name.ToLower() == "math" || reader.Name.ToLower() == "plot"))
                                                        break;
                                                if (reader.NodeType == XmlNodeType.Text)
                                                {
                                                    // Text under a tagmath outside these four values is
                                                    // ignored.
                                                    switch (tagmath)
                                                    {
                                                        case "operand":
                                                            // Operands get the same ',' and '.' to
                                                            // LangSelection.sep replacement as the plot scales.
                                                            st.Push(new EquImage(reader.Value.Replace(',', LangSelection.sep).Replace('.', LangSelection.sep), EquType.Operand, 0));
                                                            break;
                                                        case "operator":
                                                            st.Push(new EquImage(reader.Value.ToString(), EquType.Operator, arg));
                                                            break;
                                                        case "function":
                                                            {
                                                                string opStr = reader.Value.ToString();
                                                                // When the document's notation differs from the
                                                                // current one, the name is looked up by index in one
                                                                // table and replaced by the entry at the same index
                                                                // in the other. With i equal to 0, a name equal to
                                                                // TypeEURO[j] becomes TypeWORLD[j]; any other i maps
                                                                // TypeWORLD to TypeEURO. A name found in neither
                                                                // table is kept as written.
                                                                if (i != LangSelection.Type_ISO)
                                                                {
                                                                    string[] b3;
                                                                    string[] b4;
                                                                    if (i == 0)
                                                                    {
                                                                        b4 = LangSelection.TypeEURO; b3 = LangSelection.TypeWORLD;
                                                                    }
                                                                    else
                                                                    {
                                                                        b4 = LangSelection.TypeWORLD; b3 = LangSelection.TypeEURO;
                                                                    }
                                                                    for (int j = 0; j < b4.Length; j++)
                                                                    {
                                                                        if (opStr == b4[j])
                                                                        {
                                                                            opStr = b3[j];
                                                                            break;
                                                                        }
                                                                    }
                                                                }
                                                                st.Push(new EquImage(opStr, EquType.Function, arg));
                                                            }
                                                            break;
                                                        case "bracket":
                                                            // A bracket always becomes "(" with argument count
                                                            // 1, whatever its text says.
                                                            st.Push(new EquImage("(", EquType.Bracket, 1));
                                                            break;
                                                    }
                                                }
                                            }
                                            // The stack pops the newest item first, so filling
                                            // from the end restores document order. Pushes A, B, C
                                            // pop as C, B, A into indexes 2, 1, 0.
                                            EquImage[] equ = new EquImage[st.Count];
                                            for (int j = equ.Length - 1; j >= 0; j--) equ[j] = (EquImage)st.Pop();

                                            // The region's style goes into the shared
                                            // LangSelection fields before the control is created.
                                            // Slot 0 of the palette gets the title color and slot
                                            // 2 the background color, while slots 1, 3 and 4 keep
                                            // their current values.
                                            LangSelection.fontsize_ISO = fSize;
                                            LangSelection.clr = new Color[] { Color.FromArgb(titleColor), LangSelection.clr[1], Color.FromArgb(backColor), LangSelection.clr[3], LangSelection.clr[4] };
                                            if (isMath)
                                            {
                                                // Evaluate and error state are set before
                                                // ElementCreater adds the control at the offset
                                                // point; ElementCreater's return value becomes
                                                // NewLabelPos, and the formula is assigned after
                                                // insertion.
                                                MathControl me = new MathControl();
                                                me.Evaluate = Convert.ToBoolean(function_evaluate);
                                                if (function_error != "-1")
                                                {
                                                    // The stored number is cast straight to Error, and
                                                    // its message is fetched from
                                                    // SSException.GetErrorText.
                                                    me.errorId = (Error)Convert.ToInt32(function_error);
                                                    me.ErrorText = SSException.GetErrorText(me.errorId);
                                                }
                                                me.fraction_type = fraction;
                                                me.Size = new Size(Width, Height);
                                                me.Border = border;
                                                NewLabelPos = ElementCreater(me, new Point(X + MPlace.X, Y + MPlace.Y), true, false, false, !outside);
                                                me.IMG = equ;
                                                // Only non-outside loads leave the new control
                                                // selected.
                                                me.Selected = !outside;
                                                me.RePainter();
                                            }
                                            else
                                            {
                                                // A plot keeps its formula in pc.math. All scale,
                                                // rotation and transpose values are assigned before
                                                // Reset, and then the renderer's Refresh, Actualize
                                                // and RePainter run in that order.
                                                PlotControl pc = new PlotControl();
                                                pc.Evaluate = Convert.ToBoolean(function_evaluate);
                                                if (function_error != "-1")
                                                {
                                                    pc.errorId = (Error)Convert.ToInt32(function_error);
                                                    pc.ErrorText = SSException.GetErrorText(pc.errorId);
                                                }
                                                pc.Size = new Size(Width, Height);
                                                pc.Border = border;
                                                NewLabelPos = ElementCreater(pc, new Point(X + MPlace.X, Y + MPlace.Y), true, false, false, !outside);
                                                // The formula goes to the embedded math part, which
                                                // is also given Focused = false, not to the plot
                                                // itself.
                                                pc.math.IMG = equ;
                                                pc.RType = RType;
                                                pc.PType = PType;
                                                pc.math.Focused = false;
                                                pc.scale_x = scale_x;
                                                pc.scale_y = scale_y;
                                                pc.scale_z = scale_z;
                                                pc.rotate_x = rotate_x;
                                                pc.rotate_y = rotate_y;
                                                pc.rotate_z = rotate_z;
                                                pc.transpose_x = transpose_x;
                                                pc.transpose_y = transpose_y;
                                                pc.transpose_z = transpose_z;
                                                pc.prefs = true;
                                                pc.Selected = !outside;
                                                pc.Reset();
                                                pc.ren.Refresh();
                                                pc.ren.Actualize();
                                                pc.ren.RePainter();
                                            }
                                        }
                                        else
                                            if (reader.Name.ToLower() == "text")
                                            {
                                                // A missing lang falls back to the current
                                                // three-letter language; either way it is
                                                // upper-cased so that keys match the metadata form.
                                                string lang = reader.GetAttribute("lang");
                                                if (string.IsNullOrEmpty(lang))
                                                {
                                                    lang = LangSelection.CurLang3Letter;
                                                }
                                                lang = lang.ToUpper();
                                                string text = "";
                                                string hrefStr = "";
                                                // These values carry over from one p element to the
                                                // next. builtIn is updated only on a p with exactly
                                                // three attributes, so once true it stays true for
                                                // later paragraphs of the same text element.
                                                bool bold = false;
                                                bool builtIn = false;
                                                while (reader.Read())
                                                {
                                                    reader.MoveToContent();
                                                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "p")
                                                    {
                                                        // A missing bold attribute reads as null, and
                                                        // Convert.ToBoolean(null) gives false; a missing
                                                        // href leaves hrefStr null.
                                                        bold = Convert.ToBoolean(reader.GetAttribute("bold"));
                                                        hrefStr = reader.GetAttribute("href");
                                                        if (reader.AttributeCount == 3)
                                                        {
                                                            builtIn = Convert.ToBoolean(reader.GetAttribute("build-in"));
                                                        }
                                                    }
                                                    else
                                                        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "text")
                                                            break;
                                                    // Each text node overwrites text, so only the last
                                                    // paragraph's text is kept.
                                                    if (reader.NodeType == XmlNodeType.Text)
                                                    {
                                                        if (builtIn)
                                                        {
                                                            // With build-in set, the text is an integer index
                                                            // into LangSelection.MathBook, and that entry is
                                                            // used; non-numeric text throws.
                                                            text = LangSelection.MathBook[Convert.ToInt32(reader.Value)];
                                                        }
                                                        else
                                                        {
                                                            text = reader.Value;
                                                        }
                                                    }
                                                }

                                                LangSelection.fontsize_ISO = fSize;
                                                LangSelection.clr = new Color[] { Color.FromArgb(titleColor), LangSelection.clr[1], Color.FromArgb(backColor), LangSelection.clr[3], LangSelection.clr[4] };
                                                TextControl tl;
                                                // If this region already produced a control, the
                                                // text is added under this lang to that control
                                                // instead of a new one, which lets several text
                                                // elements in one region fill one TextControl.
                                                // Should that earlier control not be a TextControl,
                                                // the cast throws into the catch block.
                                                if (regionPosition != NewLabelPos)
                                                {
                                                    tl = new TextControl();
                                                    tl.Size = new Size(Width, Height);
                                                    tl.Border = border;
                                                    NewLabelPos = ElementCreater(tl, new Point(X + MPlace.X, Y + MPlace.Y), true, false, false, !outside);
                                                }
                                                else
                                                {
                                                    tl = (TextControl)controls[NewLabelPos];
                                                }
                                                // The text is stored under its upper-cased language
                                                // key, and link and bold are set after it.
                                                tl.SetText(text, lang);
                                                tl.link = hrefStr; tl.bold = bold;
                                                tl.Selected = !outside;
                                                tl.RePainter();
                                            }
                                            else
                                                if (reader.Name.ToLower() == "area")
                                                {
                                                    // An area always spans the full canvas width at a
                                                    // height of 17 and sits at x 0, so left and MPlace.X
                                                    // have no effect; only the stored Y plus MPlace.Y
                                                    // positions it.
                                                    bool single = Convert.ToBoolean(reader.GetAttribute("single"));
                                                    bool isCollapsed = Convert.ToBoolean(reader.GetAttribute("is-collapsed"));
                                                    string name = reader.GetAttribute("name");
                                                    bool showName = Convert.ToBoolean(reader.GetAttribute("show-name"));
                                                    LangSelection.fontsize_ISO = fSize;
                                                    LangSelection.clr = new Color[] { Color.FromArgb(titleColor), LangSelection.clr[1], Color.FromArgb(backColor), LangSelection.clr[3], LangSelection.clr[4] };
                                                    AreaControl rc = new AreaControl();
                                                    rc.collapsed = isCollapsed;
                                                    rc.Size = new Size(CanvasSize.Width, 17);
                                                    rc.Border = border;
                                                    NewLabelPos = ElementCreater(rc, new Point(0, Y + MPlace.Y), true, false, false, !outside);
                                                    rc.Selected = !outside;
                                                    rc.RePainter();
                                                }
                                                else
                                                    if (reader.Name.ToLower() == "picture")
                                                    {
                                                        // The stream starts empty and stays empty when there
                                                        // is no raw element or its format is neither bmp nor
                                                        // png.
                                                        MemoryStream m_st = new MemoryStream();
                                                        while (reader.Read())
                                                        {
                                                            reader.MoveToContent();
                                                            if (reader.NodeType == XmlNodeType.Element && reader.Name == "raw")
                                                            {
                                                                string format = reader.GetAttribute("format");
                                                                Stack st = new Stack();
                                                                int count = 0;
                                                                // ReadBinHex decodes up to 50 bytes of the element's
                                                                // hex content per call. The loop repeats while the
                                                                // reader is still on raw, and once the content is
                                                                // used up the reader has moved past the element, so
                                                                // Name changes and the loop stops.
                                                                byte[] buffer = new byte[50];
                                                                do
                                                                {
                                                                    count = reader.ReadBinHex(buffer, 0, 50);
                                                                    for (int k = 0; k < count; k++)
                                                                       st.Push(buffer[k]);
                                                                } while (reader.Name == "raw");
                                                                // Stack.ToArray lists the newest item first, so the
                                                                // loop writes it backwards. Pushed bytes 10, 20, 30
                                                                // come out as 30, 20, 10 and are stored as 10, 20,
                                                                // 30.
                                                                object[] b = st.ToArray();
                                                                byte[] str = new byte[b.Length];
                                                                for (int j = 0; j < b.Length; j++) str[b.Length - j - 1] = (byte)b[j];
                                                                if (format == "bmp" || format == "png")
                                                                {
                                                                    // A fresh stream replaces the empty one only for bmp
                                                                    // or png; other formats are decoded but discarded.
                                                                    m_st = new MemoryStream(str.Length);
                                                                    m_st.Write(str, 0, str.Length);
                                                                }
                                                            }
                                                            else
                                                                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "picture")
                                                                    break;
                                                        }

                                                        LangSelection.fontsize_ISO = fSize;
                                                        LangSelection.clr = new Color[] { Color.FromArgb(titleColor), LangSelection.clr[1], Color.FromArgb(backColor), LangSelection.clr[3], LangSelection.clr[4] };
                                                        PictureControl pc = new PictureControl();
                                                        pc.Border = border;
                                                        NewLabelPos = ElementCreater(pc, new Point(X + MPlace.X, Y + MPlace.Y), true, false, false, !outside);
                                                        // The image is loaded after the control is added,
                                                        // and the stream is closed straight after loading.
                                                        pc.LoadImageFromStream(m_st);
                                                        m_st.Close();
                                                        pc.Selected = !outside;
                                                        pc.RePainter();
                                                    }
                                    }
                                }
                            }
                        }
                }
                // The saved shared style is restored only here, after every region has been read.
                LangSelection.fontsize_ISO = fontSize;
                LangSelection.clr = clr;
                // Resizing and sorting happen once, after all controls are added.
                CanvasResizer();
                controls.Sort();
                // After an outside load the insertion point goes back to the origin.
                if (outside) this.MousePlace = new Point(0, 0);
            }
            catch (Exception eror)
            {
                // Any exception is reported with LangSelection.FTitle as the caption, and the
                // method returns false; controls created before the failure are not removed here.
                MessageBox.Show(eror.Message, LangSelection.FTitle);
                return false;
            }
            finally
            {
                // This runs on every exit. ReCalc recalculates the canvas, and ContinueHistory
                // closes the history mode chosen at the start.
                reader.Close();
                ReCalc();
                ContinueHistory(UnReDoType.ControlAdd);
            }
            return true;
        }

        /// <summary>
        /// Opens the file read-only and passes the stream on; the using block disposes the stream
        /// on every exit. Failures in opening the file are shown in a box and return false.
        /// </summary>
        public bool OpenXMCD(string fileName)
        {
            try
            {
                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                    return OpenXMCD(fs);
            }
            catch (Exception eror)
            {
                MessageBox.Show(eror.Message, LangSelection.FTitle);
                return false;
            }
        }

        /// <summary>
        /// Always stops history, unlike OpenXML's caching mode; parsing is done by openerXMCD.
        /// number and tab_num are passed by reference, and number is read after loading.
        /// </summary>
        bool OpenXMCD(Stream stream)
        {
            this.StopHistory();
            int number = 0;
            XmlTextReader reader = null;
            
            try
            {
                reader = new XmlTextReader(stream);
                // As in OpenXML, external resources named by the document are not resolved.
                reader.XmlResolver = null;
                // The first node is read before openerXMCD gets the reader.
                reader.Read();
                int tab_num = 0;
                this.openerXMCD(reader, ref number, ref tab_num);
            }
            catch (Exception eror)
            {
                MessageBox.Show(eror.Message, LangSelection.FTitle);
                return false;
            }
            finally
            {
                // Cleanup runs on success and failure alike: the reader is closed, the canvas is
                // resized, controls are sorted and recalculated, and history continues.
                reader.Close();
                this.CanvasResizer();
                this.controls.Sort();
                this.ReCalc();
                this.ContinueHistory(UnReDoType.ControlAdd);
            }
            // This is reached only on success, since the catch returns first. A positive number is
            // inserted into the LoadTabErr message text, for example 2 gives that text with "2" in
            // its placeholder.
            if (number > 0)
            {
                MessageBox.Show(string.Format(SSException.GetErrorText(Error.LoadTabErr), number.ToString()), LangSelection.FTitle);
            }
            return true;
        }
    }
}
