/*
 * Reads and writes worksheets as XML, either as plain text (".cws") or compressed (".scz"), and
 * registers itself with the host as the handler for both extensions. Opening sends the stream
 * through ScanStreamRegions, which reads the header into the FileContext and recurses once per
 * area, with ReadAreaContents and ReadRegionTranslate handling area titles and expression terms.
 * Saving mirrors this: SaveStreamRegions writes the header, then its recursive overload takes
 * regions one at a time from the RegionsEnumerator, with WriteAreaContents, WriteRegionTranslate
 * and WriteTerms producing the elements that the readers expect. While a file is read, the global
 * font height and control colors are overwritten for each region built, and OpenFileType puts them
 * back after a successful read. Initialize must run before FileTypesHandled or Dependences return
 * anything but null.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Drawing;

using TalviMex.Control;
using TalviMex.Manager;

namespace TalviMexFileType {
    public partial class TalviMexFileType : IPluginHandleFileTypes, IPluginOpenFileTypes, IPluginSaveFileTypes, IPlugin, IDisposable {

        /// <summary>
        /// Assemblies this plugin declares it depends on; filled in by IPlugin.Initialize and null
        /// until then.
        /// </summary>
        private AssemblyInfo[] dependences;
        /// <summary>
        /// The extensions this plugin can open and save; filled in by IPlugin.Initialize and null
        /// until then.
        /// </summary>
        private FileType[] handleTypes;

        public TalviMexFileType() {}

        #region IPluginOpenFileTypes Members

        /// <summary>
        /// Appends the file's regions to the caller's list and its header data to context. Returns
        /// false for any extension other than ".cws" or ".scz", and false when ScanStreamRegions
        /// rejects the file because of its version or because the user declines the plugin warning.
        /// </summary>
        bool IPluginOpenFileTypes.OpenFileType(Stream stream, List<RegionBase> regions, FileContext context) {

            if (context.Extension == ".cws" || context.Extension == ".scz") {

                int step;
                Color[] colors;

                // ScanStreamRegions overwrites FontHeight and ControlColors for every region it
                // builds, so the current values are kept here and written back once the whole file
                // is read.
                step = GlobalParams.FontHeight;
                colors = GlobalParams.ControlColors;
                // Seeded from the current global settings, so a file without a settings element is
                // parsed with the user's own decimal places, exponent threshold and fraction
                // style.
                FileParsingContext parsingContext = new FileParsingContext();

                parsingContext.DecimalPlaces = GlobalParams.DecimalPlaces;
                parsingContext.ExponentialThreshold = GlobalParams.ExponentialThreshold;
                parsingContext.FractionType = GlobalParams.FractionsTypeNumeric;

                // Region indexes shared by ref across every recursive scan of this file; -1 means
                // no region has been recorded yet.
                int regionSelection = -1;
                int regionsSelStart = -1;
                // Stays Guid.Empty unless the file's settings give a naming value;
                // ReadRegionTranslate converts variable names from this naming to the current one.
                Guid namingType = Guid.Empty;
                if (context.Extension == ".cws") {
                    using (XmlTextReader xtr = new XmlTextReader(stream)) {
                        // With no resolver, external entities and DTDs named in the file are not
                        // fetched.
                        xtr.XmlResolver = null;
                        // Consumes the first node (normally the XML declaration);
                        // ScanStreamRegions begins with its own Read, which moves on to the node
                        // after it.
                        xtr.Read();
                        if (!ScanStreamRegions(xtr, regions, context, parsingContext, ref regionSelection, ref regionsSelStart, ref namingType))
                            return false;
                    }
                } else if (context.Extension == ".scz") {
                    // The compressed file is expanded into memory and rewound, so the XML reader
                    // starts at the first byte whatever position Decompress leaves the stream at.
                    using (MemoryStream outstream = DataCompression.Decompress(stream)) {
                        outstream.Position = 0;
                        using (XmlTextReader xtr = new XmlTextReader(outstream)) {
                            xtr.XmlResolver = null;
                            xtr.Read();
                            if (!ScanStreamRegions(xtr, regions, context, parsingContext, ref regionSelection, ref regionsSelStart, ref namingType))
                                return false;
                        }
                    }
                }

                // Puts back the values saved at the start, so the settings of the last region
                // section read do not remain as the global defaults.
                GlobalParams.FontHeight = step;
                GlobalParams.ControlColors = colors;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Walks sibling nodes and handles "header" and "regions" elements, filling regions and
        /// context. Each start area leads to a nested call that reads the area's contents and
        /// returns true at the matching end area, so the caller picks up after the area. Also
        /// returns true when the stream ends, or right after the header when context.infoOnly is
        /// set. Returns false if the file's version is too old or the user chooses No on the plugin
        /// warning, and passes a false from any nested call straight up.
        /// </summary>
        private bool ScanStreamRegions(XmlTextReader xtr, List<RegionBase> regions, FileContext context, FileParsingContext parsingContext, ref int regionSelection, ref int regionsSelStart, ref Guid namingType) {
            // Coordinates are stored divided by this factor and are multiplied back here; for
            // example, with a factor of 2, left="30" becomes 60. The cast drops any fractional
            // part of the factor.
            int factor = (int)GlobalParams.ScreenResolutionFactor;
            // Lower-cased name of the most recently opened element; text nodes are assigned to a
            // field by this name, not by their own position.
            string xtr_element = String.Empty;

            while (xtr.Read()) {

                #region old header section

                // For a processing instruction that contains "version", the number is the last
                // quoted value: for version="0.94", splitting on quotes gives {"version=", "0.94",
                // ""}, and the item second from the end is "0.94".
                while (xtr.NodeType == XmlNodeType.ProcessingInstruction) {
                    if (xtr.Value.IndexOf("version") != -1) {

                        string[] vStr = xtr.Value.Split('"');
                        string verStr = vStr[vStr.Length - 2];
                        string[] verNum = verStr.Split('.', ',');

                        // The version passes if its major part is above 0 or its minor part is
                        // above 50: "0.94" passes, "0.50" rejects the whole file. A string with no
                        // '.' or ',' has no second part, and indexing it throws.
                        if (Convert.ToInt16(verNum[0]) > 0 || Convert.ToInt16(verNum[1]) > 50)
                            break;
                        return false;
                    }
                    // Processing instructions without "version" are skipped; the loop stops at the
                    // first other node.
                    xtr.Read();
                }

                #endregion

                // Skips whitespace and comments so the element checks below see the next element.
                xtr.MoveToContent();

                #region Header section

                // Header section: reads until its matching end tag, storing page state, links,
                // per-language metadata, number settings, page layout and plugin versions.
                if (xtr.NodeType == XmlNodeType.Element && xtr.Name.ToLower() == "header") {
                    while (xtr.Read()) {
                        xtr.MoveToContent();
                        if (xtr.NodeType == XmlNodeType.Element)
                            xtr_element = xtr.Name.ToLower();
                        else if (xtr.NodeType == XmlNodeType.EndElement && xtr.Name.ToLower() == "header") {
                            // With infoOnly set, reading stops after the header and the regions
                            // are never parsed, leaving the caller's list as it was.
                            if (context.infoOnly)
                                return true;
                            else
                                break;
                        }
                        else if (xtr.NodeType == XmlNodeType.Text) {
                            if (xtr_element == "state") {
                                // "true" makes the sheet editable and "false" read-only;
                                // Convert.ToBoolean throws FormatException on any other text.
                                context.pageState = Convert.ToBoolean(xtr.Value) ? WorksheetEditStatus.Editable : WorksheetEditStatus.ReadOnly;
                            }
                            else if (xtr_element == "shortcut") {
                                context.Shortcut = xtr.Value;
                            }
                            else if (xtr_element == "home") {
                                context.homeFile = xtr.Value;
                            }
                            else if (xtr_element == "back") {
                                context.backFile = xtr.Value;
                            }
                        }
                        // Tested after the text branch in the same pass, so it fires only when the
                        // current node is the start of meta. The nested loop then reads that block
                        // through to its end tag.
                        if (xtr_element == "meta" && xtr.NodeType == XmlNodeType.Element) {
                            // Read before the nested loop moves the reader off the meta element,
                            // because attributes are available only while the reader is on it.
                            string strLang = xtr.GetAttribute("lang");
                            WorksheetInfo info = new WorksheetInfo();
                            while (xtr.Read()) {
                                xtr.MoveToContent();
                                if (xtr.NodeType == XmlNodeType.Element)
                                    xtr_element = xtr.Name.ToLower();
                                else if (xtr.NodeType == XmlNodeType.EndElement && xtr.Name.ToLower() == "meta") {
                                    break;
                                }
                                else if (xtr.NodeType == XmlNodeType.Text) {
                                    if (xtr_element == "title") {
                                        info.Title = xtr.Value;
                                    }
                                    else if (xtr_element == "author") {
                                        info.Author = xtr.Value;
                                    }
                                    else if (xtr_element == "translator") {
                                        info.Translator = xtr.Value;
                                    }
                                    else if (xtr_element == "description") {
                                        info.Description = xtr.Value;
                                    }
                                    else if (xtr_element == "company") {
                                        info.Company = xtr.Value;
                                    }
                                    else if (xtr_element == "keywords") {
                                        info.Keywords = xtr.Value;
                                    }
                                }
                            }

                            // Metadata with no lang attribute is filed under "NEUTRAL"; every key
                            // is upper-cased, and SaveStreamRegions lower-cases them again on
                            // output.
                            if (string.IsNullOrEmpty(strLang))
                                strLang = "neutral";
                            context.MetaData.Add(strLang.ToUpper(), info);
                        }
                        else if (xtr_element == "settings" && xtr.NodeType == XmlNodeType.Element) {
                            while (xtr.Read()) {
                                xtr.MoveToContent();
                                if (xtr.NodeType == XmlNodeType.Element)
                                    xtr_element = xtr.Name.ToLower();
                                else if (xtr.NodeType == XmlNodeType.EndElement && xtr.Name.ToLower() == "settings") {
                                    break;
                                }
                                else if (xtr.NodeType == XmlNodeType.Text) {
                                    // A value of 0 selects namingEuro and any other integer
                                    // selects namingWorld; text that is not an integer throws.
                                    if (xtr_element == "naming") {
                                        int nametype = Convert.ToInt32(xtr.Value);
                                        namingType = (nametype == 0) ? GlobalParams.namingEuro : GlobalParams.namingWorld;
                                    }
                                    else if (xtr_element == "digitsafterdecimalpoint") {
                                        parsingContext.DecimalPlaces = Convert.ToInt32(xtr.Value);
                                    }
                                    else if (xtr_element == "exponentthreshold") {
                                        parsingContext.ExponentialThreshold = Convert.ToInt32(xtr.Value);
                                    }
                                    else if (xtr_element == "fractiondisplacetype") {
                                        // An unrecognized value leaves the fraction style taken
                                        // from the global settings.
                                        switch (xtr.Value) {
                                            case "vertical":
                                                parsingContext.FractionType = FractionsType.Vertical;
                                                break;
                                            case "inline":
                                                parsingContext.FractionType = FractionsType.Inline;
                                                break;
                                            case "decimal":
                                                parsingContext.FractionType = FractionsType.Decimal;
                                                break;
                                        }
                                    }
                                }
                            }
                        }
                        else if (String.Equals(xtr_element, "page", StringComparison.OrdinalIgnoreCase) && xtr.NodeType == XmlNodeType.Element) {

                            // ForceOff always makes the page model inactive and ForceOn always
                            // makes it active. In any other mode the file's "active" attribute
                            // decides, and an absent attribute counts as true.
                            bool pageModelActive = TalviMex.Manager.GlobalParams.PrintingBoundsMode != ModeEnum.ForceOff;
                            if (pageModelActive && TalviMex.Manager.GlobalParams.PrintingBoundsMode != ModeEnum.ForceOn)
                                if (!String.IsNullOrEmpty(xtr.GetAttribute("active")))
                                    pageModelActive = System.Convert.ToBoolean(xtr.GetAttribute("active"));
                            context.PageModel.Active = pageModelActive;

                            // Absent attributes default to printAreas = true and simple = false.
                            bool pageModelPrintAreas = true;
                            if (!String.IsNullOrEmpty(xtr.GetAttribute("printAreas")))
                                pageModelPrintAreas = System.Convert.ToBoolean(xtr.GetAttribute("printAreas"));
                            context.PageModel.PrintAreas = pageModelPrintAreas;

                            bool pageModelSimple = false;
                            if (!String.IsNullOrEmpty(xtr.GetAttribute("simple")))
                                pageModelSimple = System.Convert.ToBoolean(xtr.GetAttribute("simple"));
                            context.PageModel.SimpleEqualsOnly = pageModelSimple;

                            while (xtr.Read()) {
                                xtr.MoveToContent();
                                if (xtr.NodeType == XmlNodeType.Element)
                                    xtr_element = xtr.Name.ToLower();
                                else if (xtr.NodeType == XmlNodeType.EndElement && String.Equals(xtr.Name, "page", StringComparison.OrdinalIgnoreCase)) {
                                    break;
                                }

                                // Size and margins come only from attributes.
                                // Convert.ToInt32(null) returns 0, so an absent number becomes 0,
                                // while an absent orientation makes Enum.Parse throw.
                                if (xtr.NodeType == XmlNodeType.Element) {
                                    if (xtr_element == "size") {
                                        context.PageModel.PaperId = Convert.ToInt32(xtr.GetAttribute("paperid"));
                                        context.PageModel.Orientation = (PageOrientation)Enum.Parse(typeof(PageOrientation), xtr.GetAttribute("orientation"), true);
                                        context.PageModel.Size = new Size(Convert.ToInt32(xtr.GetAttribute("width")), Convert.ToInt32(xtr.GetAttribute("height")));
                                    }
                                    else if (xtr_element == "margins") {
                                        context.PageModel.Margins.Left = Convert.ToInt32(xtr.GetAttribute("left"));
                                        context.PageModel.Margins.Right = Convert.ToInt32(xtr.GetAttribute("right"));
                                        context.PageModel.Margins.Top = Convert.ToInt32(xtr.GetAttribute("top"));
                                        context.PageModel.Margins.Bottom = Convert.ToInt32(xtr.GetAttribute("bottom"));
                                    }
                                    else if (xtr_element == "header") {
                                        // This is the page's running header, not the file header,
                                        // because it is reached only inside the page loop.
                                        // Alignment and color fall back to the global page model
                                        // when their attributes are absent.
                                        TextAlignment alignmentText;
                                        if (!String.IsNullOrEmpty(xtr.GetAttribute("alignment")))
                                            alignmentText = (TextAlignment)Enum.Parse(typeof(TextAlignment), xtr.GetAttribute("alignment"), true);
                                        else
                                            alignmentText = GlobalParams.PageModel.Header.Alignment;

                                        Color colorText;
                                        if (!String.IsNullOrEmpty(xtr.GetAttribute("color")))
                                            colorText = Color.FromArgb(TalviMex.Manager.GlobalParams.WebColorToColor(xtr.GetAttribute("color")));
                                        else
                                            colorText = GlobalParams.PageModel.Header.Color;

                                        // ReadElementContentAsString reads the element's text and
                                        // leaves the reader on the node after its end tag.
                                        context.PageModel.Header = new RunningTitle(xtr.ReadElementContentAsString(), colorText, alignmentText);
                                    }
                                    else if (xtr_element == "footer") {
                                        TextAlignment alignmentText;
                                        if (!String.IsNullOrEmpty(xtr.GetAttribute("alignment")))
                                            alignmentText = (TextAlignment)Enum.Parse(typeof(TextAlignment), xtr.GetAttribute("alignment"), true);
                                        else
                                            alignmentText = GlobalParams.PageModel.Footer.Alignment;

                                        Color colorText;
                                        if (!String.IsNullOrEmpty(xtr.GetAttribute("color")))
                                            colorText = Color.FromArgb(TalviMex.Manager.GlobalParams.WebColorToColor(xtr.GetAttribute("color")));
                                        else
                                            colorText = GlobalParams.PageModel.Footer.Color;

                                        context.PageModel.Footer = new RunningTitle(xtr.ReadElementContentAsString(), colorText, alignmentText);
                                    }
                                }
                            }
                        }
                        else if (xtr_element == "plugins" && xtr.NodeType == XmlNodeType.Element) {
                            // Gathers one message for each plugin reference that is too new or
                            // unknown; all of them are shown together in a single dialog
                            // afterwards.
                            List<string> versionIssues = new List<String>();
                            // The file name without its folder; if the path has no separator,
                            // LastIndexOf returns -1 and the whole string is kept.
                            string fileModName = context.FullName.Substring(context.FullName.LastIndexOf(Path.DirectorySeparatorChar) + 1);

                            while (xtr.Read()) {
                                xtr.MoveToContent();
                                if (xtr.NodeType == XmlNodeType.Element) {
                                    if (xtr.Name.ToLower() == "plugin") {
                                        string refName = xtr.GetAttribute("name");
                                        // The version and guid attributes are required; an absent
                                        // or malformed value makes the Version or Guid constructor
                                        // throw.
                                        Version refVersion = new Version(xtr.GetAttribute("version"));
                                        Guid refGuid = new Guid(xtr.GetAttribute("guid"));

                                        // The entry carrying the host's own GUID sets
                                        // parsingContext.Version, which ReadAreaContents compares
                                        // against 0.94, and it warns when the file needs a newer
                                        // host.
                                        if (refGuid == GlobalParams.Info.PublicGuid) {
                                            parsingContext.Version = refVersion;
                                            if (refVersion > GlobalParams.Info.Version) {
                                                versionIssues.Add(String.Format(EvaluationException.GetErrorText(Errors.Plugin_VersionBeyond), fileModName, refName, refVersion.ToString()));
                                            }
                                        } else {
                                            bool found = false;
                                            // A known plugin is accepted when the file names an
                                            // older major version, or the same major version with
                                            // an equal or lower minor. With 1.3 installed, 1.2 and
                                            // 0.9 pass, while 1.5 and 2.0 add a message.
                                            foreach (PluginInfo elem in GlobalParams.Plugins) {
                                                if (refGuid == elem.Info.PublicGuid) {
                                                    found = true;
                                                    if (refVersion.Major < elem.Info.Version.Major)
                                                        break;
                                                    if (refVersion.Major == elem.Info.Version.Major &&
                                                        refVersion.Minor <= elem.Info.Version.Minor)
                                                        break;
                                                    versionIssues.Add(String.Format(EvaluationException.GetErrorText(Errors.Plugin_OK), fileModName, refName, refVersion.ToString()));
                                                    break;
                                                }
                                            }
                                            // A GUID that matches no installed plugin gets its own
                                            // message, which includes the GUID.
                                            if (!found)
                                                versionIssues.Add(String.Format(EvaluationException.GetErrorText(Errors.Plugin_VersionNotRecognized), fileModName, refName, refVersion.ToString(), refGuid.ToString()));
                                        }
                                    }
                                } else if (xtr.NodeType == XmlNodeType.EndElement && xtr.Name.ToLower() == "plugins") {
                                    break;
                                }
                            }

                            // The dialog lists every issue, and No is the default button; choosing
                            // No makes the whole open fail.
                            if (versionIssues.Count > 0) {
                                string message = String.Format(EvaluationException.GetErrorText(Errors.Plugin_VersionList), fileModName) + "\n";
                                for (int i = 0; i < versionIssues.Count; i++)
                                    message += "\n" + versionIssues[i] + "\n";
                                message += String.Format(EvaluationException.GetErrorText(Errors.Plugin_VersionContinue), fileModName);

                                if (MessageBox.Show(message, GlobalParams.Info.Title + " - " + TalviMex.Manager.GlobalParams.Info.Version.ToString(), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.No)
                                    return false;
                            }
                        }
                        else if (xtr_element == "debugging" && xtr.NodeType == XmlNodeType.Element) {
                            // Only the exact value "true" changes anything, and it only switches
                            // debugging on; it never switches it off.
                            string test = xtr.GetAttribute("test");
                            if (test == "true")
                                GlobalParams.Debug = true;
                        }
                    }
                }

                #endregion

                else if (xtr.NodeType == XmlNodeType.Element && xtr.Name.ToLower() == "regions") {

                    #region Regions section

                    // The index the first region created in this section will take. Once
                    // regionsSelStart equals it, further language elements in the same section are
                    // merged into that region instead of creating new ones.
                    regionSelection = regions.Count;
                    // Each regions element carries shared layout attributes (position, size, font
                    // height, colors, border) for the region inside it.
                    int step = 10;
                    int cColor = 0, bColor = 0;
                    int cWidth = 0, cHeight = 0;

                    // An absent attribute yields 0 through Convert.ToInt32(null); areas are saved
                    // without "left", so they read as 0.
                    int locationX = Convert.ToInt32(xtr.GetAttribute("left")) * factor;
                    int locationY = Convert.ToInt32(xtr.GetAttribute("top")) * factor;

                    // The font height is stored with the standard decimal symbol, which is swapped
                    // for the system one before conversion. "speed" is accepted when "fontHeight"
                    // is absent, and 10 is used when both are absent.
                    if (!String.IsNullOrEmpty(xtr.GetAttribute("fontHeight")))
                        step = Convert.ToInt16(xtr.GetAttribute("fontHeight").Replace(GlobalParams.DecimalSymbolStandard, GlobalParams.DecimalSymbolSystem));
                    else if (!String.IsNullOrEmpty(xtr.GetAttribute("speed")))
                        step = Convert.ToInt16(xtr.GetAttribute("speed").Replace(GlobalParams.DecimalSymbolStandard, GlobalParams.DecimalSymbolSystem));
                    else
                        step = 10;

                    // Colors left at 0 become Color.FromArgb(0), that is, the ARGB value zero.
                    if (!String.IsNullOrEmpty(xtr.GetAttribute("color")))
                        cColor = GlobalParams.WebColorToColor(xtr.GetAttribute("color"));

                    // "backColor" takes priority over "back"; SaveStreamRegions writes "back".
                    if (!String.IsNullOrEmpty(xtr.GetAttribute("backColor")))
                        bColor = GlobalParams.WebColorToColor(xtr.GetAttribute("backColor"));
                    else if (!String.IsNullOrEmpty(xtr.GetAttribute("back")))
                        bColor = GlobalParams.WebColorToColor(xtr.GetAttribute("back"));

                    // Width defaults to 0 when absent; an absent height also ends up 0, through
                    // Convert.ToInt32(null).
                    if (!String.IsNullOrEmpty(xtr.GetAttribute("width")))
                        cWidth = Convert.ToInt32(xtr.GetAttribute("width")) * factor;
                    else
                        cWidth = 0;
                    cHeight = Convert.ToInt32(xtr.GetAttribute("height")) * factor;

                    // Border is on only when the attribute says true; SaveStreamRegions writes it
                    // only in that case.
                    bool bColored = false;
                    string colored = xtr.GetAttribute("border");
                    if (!String.IsNullOrEmpty(colored))
                        bColored = Convert.ToBoolean(colored);

                    // Input data stays visible unless the file says otherwise; the writer emits
                    // "inputData" only when it is false.
                    bool inputVisible = true;
                    if (!String.IsNullOrEmpty(xtr.GetAttribute("inputData")))
                        inputVisible = Convert.ToBoolean(xtr.GetAttribute("inputData"));

                    // When a file is inserted into an open sheet (context.outside false),
                    // positions shift to the cursor plus the current vertical delta; a whole file
                    // keeps its own coordinates.
                    Point offset = (!context.outside) ? new Point(context.CursorLocation.X, context.CursorLocation.Y + context.currentDelta) : new Point(0, 0);

                    while (xtr.Read()) {

                        xtr.MoveToContent();
                        // The end tag name is compared case-sensitively here, unlike the
                        // lower-cased start-tag checks. A translatable region collected over
                        // several language elements gets SetCurrentValue only once the last of
                        // them is read.
                        if (xtr.NodeType == XmlNodeType.EndElement && xtr.Name == "regions") {
                            if (regionSelection == regionsSelStart && regionSelection != -1 && regions.Count > regionSelection && regions[regionSelection] is RegionTranslatable) {
                                ((RegionTranslatable)regions[regionSelection]).SetCurrentValue();
                            }
                            break;
                        }
                        else if (xtr.NodeType == XmlNodeType.Element && xtr.Name.ToLower() == "area") {
                            // The section's text and back colors replace entries 0 and 2 of
                            // ControlColors, and the other entries keep their current values;
                            // OpenFileType restores the originals after a successful read.
                            GlobalParams.FontHeight = step;
                            GlobalParams.ControlColors = new Color[] { Color.FromArgb(cColor), GlobalParams.ControlColors[1], Color.FromArgb(bColor), GlobalParams.ControlColors[3], GlobalParams.ControlColors[4] };
                            AreaRegion region = new AreaRegion();
                            // Placeholder size; the area is sized later, after Invalidate or
                            // further layout.
                            region.Size = new Size(150, 17); // temp size
                            region.Border = bColored;

                            bool hide = false;
                            // A single area is a self-contained, collapsed marker with an optional
                            // label and no nested regions.
                            if (xtr.GetAttribute("single") == "true") {
                                if (!String.IsNullOrEmpty(xtr.GetAttribute("name")))
                                   region.Label = xtr.GetAttribute("name");
                                region.collapsed = true;
                                region.Single = true;
                            }
                            else if (xtr.GetAttribute("end") != "true") { // end-tag for areas not needed
                                if (!String.IsNullOrEmpty(xtr.GetAttribute("name")))
                                    region.Label = xtr.GetAttribute("name");
                                if (!String.IsNullOrEmpty(xtr.GetAttribute("editable")))
                                    region.evaluate = Convert.ToBoolean(xtr.GetAttribute("editable"));
                                if (!String.IsNullOrEmpty(xtr.GetAttribute("password")))
                                    hide = Convert.ToBoolean(xtr.GetAttribute("password"));

                                bool collapsed = false;
                                if (!String.IsNullOrEmpty(xtr.GetAttribute("collapsed")))
                                    collapsed = Convert.ToBoolean(xtr.GetAttribute("collapsed"));
                                else if (!String.IsNullOrEmpty(xtr.GetAttribute("collapse")))
                                    collapsed = Convert.ToBoolean(xtr.GetAttribute("collapse"));

                                region.collapsed = collapsed;
                                // Marks the start of an area; an end area (end="true") gets
                                // neither top nor Single set.
                                region.top = true;
                            }
                            // Areas always sit at x = 0; only the vertical position is taken from
                            // the file and shifted by the insert offset.
                            region.Location = new Point(0, locationY + offset.Y);
                            regions.Add(region);
                            // Points at the area just added, so that a later element in the same
                            // section is not mistaken for a new region.
                            regionsSelStart = regions.Count - 1;

                            if (xtr.GetAttribute("single") != "true") {
                                // The end area closes the area opened by the caller: returning
                                // true ends this nested scan, and the caller's loop carries on.
                                if (xtr.GetAttribute("end") == "true") {
                                    region.Invalidate();
                                    return true;
                                }

                                // Reads the area's title elements up to its end tag; the following
                                // nested scan then reads the contained regions until the matching
                                // end area.
                                ReadAreaContents(xtr, region, parsingContext, xtr.Name, context.outside);
                                if (!hide) {
                                    if (!ScanStreamRegions(xtr, regions, context, parsingContext, ref regionSelection, ref regionsSelStart, ref namingType))
                                        return false;
                                }
                                else {
                                    // For a password area, the next node is the CDATA written by
                                    // SaveStreamRegions: Base64 text of an archive that holds the
                                    // inner regions as a separate XML document.
                                    xtr.Read();
                                    byte[] input = Convert.FromBase64String(xtr.Value);
                                    using (MemoryStream mss = new MemoryStream()) {
                                        mss.Write(input, 0, input.Length);
                                        mss.Flush();
                                        mss.Position = 0;
                                        using (Archiver archive = Archiver.Open(mss, FileAccess.Read)) {
                                            // Only the first archive entry is read. Its file name
                                            // is the value SaveStreamRegions stored from
                                            // region.Password, so it is copied back into that
                                            // property.
                                            Archiver.FileEntry fe = archive.ReadCentralDir()[0];
                                            region.Password = fe.FileName;
                                            using (MemoryStream newmstream = archive.ExtractFile(fe)) {
                                                newmstream.Flush();
                                                newmstream.Position = 0;
                                                // The inner document gets its own reader with no
                                                // resolver; the recursive scan reads its regions and
                                                // end area into the same list.
                                                using (XmlTextReader xtr2 = new XmlTextReader(newmstream)) {
                                                    xtr2.XmlResolver = null;
                                                    if (!ScanStreamRegions(xtr2, regions, context, parsingContext, ref regionSelection, ref regionsSelStart, ref namingType))
                                                        return false;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else {
                                // Single areas have titles but no nested regions, so only their
                                // contents are read.
                                ReadAreaContents(xtr, region, parsingContext, xtr.Name, context.outside);
                            }
                        }
                        else if (xtr.NodeType == XmlNodeType.Element) {

                            // Any other element is a region whose element name equals the assembly
                            // file name of an enabled custom-region plugin; names that match no
                            // plugin are skipped without error.
                            GlobalParams.FontHeight = step;
                            GlobalParams.ControlColors = new Color[] { Color.FromArgb(cColor), GlobalParams.ControlColors[1], Color.FromArgb(bColor), GlobalParams.ControlColors[3], GlobalParams.ControlColors[4] };
                            foreach (PluginInfo info in Worksheet.CustomRegionPlugins)
                                if (info.Enabled && Worksheet.AssemblyFileName(info.Plugin) == xtr.Name.ToLower()) {
                                    // A new region is created unless a translatable region was
                                    // already created in this same section, in which case the
                                    // element adds another language to it.
                                    if (regionSelection != regionsSelStart) {

                                        RegionBase region = ((IPluginCustomRegion)info.Plugin).CreateNew();
                                        region.Border = bColored;
                                        // Size and position come from the surrounding regions
                                        // element, scaled by factor and shifted by the insert
                                        // offset.
                                        region.Size = new Size(cWidth, cHeight);
                                        region.Location = new Point(locationX + offset.X, locationY + offset.Y);

                                        if (region is RegionEvaluable) {
                                            // On a region element, "speed" holds the optimization:
                                            // absent or "true" gives 1, "false" gives 0, and any
                                            // other value is parsed as a number. For example, "2"
                                            // gives (OptimizationType)2, after truncation to a
                                            // byte.
                                            string temp = xtr.GetAttribute("speed");
                                            if (String.IsNullOrEmpty(temp) || temp.ToLower() == "true") {
                                                temp = "1";
                                            }
                                            else if (temp.ToLower() == "false") {
                                                temp = "0";
                                            }
                                            ((RegionEvaluable)region).Optimization = (OptimizationType)(byte)Convert.ToInt32(temp);
                                            // A stored error number restores both the error id and
                                            // its message text.
                                            if (!String.IsNullOrEmpty(xtr.GetAttribute("error"))) {
                                                ((RegionEvaluable)region).ErrorId = (Errors)Convert.ToInt32(xtr.GetAttribute("error"));
                                                ((RegionEvaluable)region).ErrorText = EvaluationException.GetErrorText(((RegionEvaluable)region).ErrorId);
                                            }
                                            if (!String.IsNullOrEmpty(xtr.GetAttribute("editable")))
                                                ((RegionEvaluable)region).Evaluable = Convert.ToBoolean(xtr.GetAttribute("editable"));
                                        }

                                        // The region reads its own content first;
                                        // ReadRegionTranslate then continues from wherever FromXml
                                        // left the reader.
                                        region.FromXml(xtr, parsingContext);

                                        #region Region translate

                                        if (region is RegionEvaluable) {
                                            SubstituteTermsGroup substituteTerms = new SubstituteTermsGroup();
                                            // The element name passed in is the plugin's assembly
                                            // file name, which is where term reading stops;
                                            // section contents arrive through substituteTerms.
                                            var afterEvalTerms = ReadRegionTranslate(xtr, namingType, Worksheet.AssemblyFileName(info.Plugin), ref substituteTerms, (RegionEvaluable)region);

                                            if (((RegionEvaluable)region).Description != null)
                                                ((RegionEvaluable)region).Description.SetCurrentValue();

                                            // No loose top-level terms means the sections written
                                            // by WriteRegionTranslate are used. The before_eval
                                            // terms come first; the speed terms follow with a ";"
                                            // operator of two children, then the after_eval terms
                                            // with a "," operator of two children. For example, x,
                                            // y, z become x, y, ";", z, ",".
                                            if (afterEvalTerms.Count == 0) {
                                                afterEvalTerms = substituteTerms.beforeEvalTerms;
                                                if (substituteTerms.voidBeforeTerms.Count > 0) {
                                                    afterEvalTerms.AddRange(substituteTerms.voidBeforeTerms);
                                                    afterEvalTerms.Add(new Term(";", TermType.Operator, 2));
                                                }
                                                if (substituteTerms.voidAfterTerms.Count > 0) {
                                                    afterEvalTerms.AddRange(substituteTerms.voidAfterTerms);
                                                    afterEvalTerms.Add(new Term(",", TermType.Operator, 2));
                                                }
                                            }

                                            // An optimization found while reading the terms
                                            // overrides the one taken from the "speed" attribute.
                                            if (substituteTerms.bOptimizationRead)
                                                ((RegionEvaluable)region).Optimization = substituteTerms.GetOptimization();

                                            ((RegionEvaluable)region).Terms = afterEvalTerms.ToArray();

                                        }

                                        #endregion

                                        // Only regions that expose input data receive the
                                        // section's inputData flag.
                                        if (region as IRegionWithInputData != null) {
                                            ((IRegionWithInputData)region).InputDataVisibility = inputVisible;
                                        }

                                        regions.Add(region);
                                        // Non-translatable regions are complete after one element;
                                        // translatable ones record their index so later language
                                        // elements merge into them.
                                        if (!(region is RegionTranslatable)) {
                                            break;
                                        }
                                        else {
                                            regionsSelStart = regions.Count - 1;
                                        }
                                    }
                                    else {
                                        // A later language element of a translatable region is
                                        // read into the region created first in this section.
                                        RegionBase temp = regions[regionsSelStart];
                                        temp.FromXml(xtr, parsingContext);
                                    }
                                    // Stops searching after the first matching plugin, so each
                                    // element is handled at most once.
                                    break;
                                }
                        }
                    }

                    #endregion

                }
            }
            
            return true;
        }
        /// <summary>
        /// Reads the per-language title elements of an area until the end tag named endElement. The
        /// titles are read when the file is opened as a whole, or when the version recorded from
        /// the host's plugin entry is at least 0.94; otherwise the reader is left where it is.
        /// </summary>
        private void ReadAreaContents(XmlTextReader xtr, AreaRegion region, FileParsingContext parsingContext, string endElement, bool outside) {
            if (!outside || parsingContext.Version >= new Version(0, 94))
            {
                // An empty area element has no end tag to wait for, so reading it would run into
                // the following nodes.
                if (xtr.IsEmptyElement)
                    return;

                while (xtr.Read())
                {
                    xtr.MoveToContent();
                    if (xtr.NodeType == XmlNodeType.Element && xtr.Name == "title")
                    {
                        // Each title is read with a fresh parsing context and becomes the current
                        // label text. Skip then moves past the rest of the title element.
                        region.LabelRegion.FromXml(xtr, new FileParsingContext());
                        region.LabelRegion.SetCurrentValue();
                        xtr.Skip();
                    }
                    else if (xtr.NodeType == XmlNodeType.EndElement && xtr.Name.ToLower() == endElement)
                        break;
                }
            }
        }

        /// <summary>
        /// Collects the terms directly under the current element, stopping at the region's end tag
        /// or at the end of a before_eval, after_eval or speed section. Each of these sections
        /// recurses and stores its result in substituteTerms: before_eval in beforeEvalTerms,
        /// after_eval in voidAfterTerms and speed in voidBeforeTerms. A "term" element's type,
        /// unicode and protected attributes decide how its text becomes a Term.
        /// </summary>
        private List<Term> ReadRegionTranslate(XmlTextReader xtr, Guid gNamingType, string endElement, ref SubstituteTermsGroup substituteTerms, RegionEvaluable region) {
            string stateTerm = String.Empty;
            int stateTermChild = 0;
            bool wasAlignmentTerm = false;
            bool wasNumberTerm = false;
            bool wasSpecialTerm = false;
            bool wasTermToEvaluate = false;
            List<Term> terms = new List<Term>();

            while (xtr.Read())
            {
                // MoveToContent would skip insignificant whitespace, so right after a term opens,
                // a whitespace node is kept to become the term's text.
                if (!wasTermToEvaluate || xtr.NodeType != XmlNodeType.Whitespace)
                    xtr.MoveToContent();

                if (xtr.NodeType == XmlNodeType.Element && xtr.Name == "description")
                {
                    // A description element turns on the region's description, with its position,
                    // visibility and translated text; Skip moves past the rest of it.
                    region.CreateDescription();
                    if (!String.IsNullOrEmpty(xtr.GetAttribute("position")))
                        region.DescriptionPosition = (ElementPosition)Enum.Parse(typeof(ElementPosition), xtr.GetAttribute("position"), true);
                    region.ShowDescription = Convert.ToBoolean(xtr.GetAttribute("active"));
                    region.Description.FromXml(xtr, new FileParsingContext());
                    xtr.Skip();
                    continue;
                }

                if (xtr.NodeType == XmlNodeType.Element && xtr.Name == "term") {
                    stateTerm = xtr.GetAttribute("type");
                    // A term counts as protected unless the attribute is exactly "false", so an
                    // absent attribute also counts as protected.
                    wasSpecialTerm = xtr.GetAttribute("protected") != "false";
                    // The child count is read only when the element has more than one attribute;
                    // otherwise the previous term's count is kept.
                    if (xtr.AttributeCount > 1)
                        stateTermChild = Convert.ToInt16(xtr.GetAttribute("cntn"));
                    // unicode="text" marks a string literal to be re-quoted, and unicode="right"
                    // marks a value that gets a leading ";".
                    wasAlignmentTerm = xtr.GetAttribute("unicode") == "text";
                    wasNumberTerm = xtr.GetAttribute("unicode") == "right";

                    // Empty term elements stand for an empty string ('""'), an empty right-hand
                    // marker (";") or an empty undefined term, matching the way WriteTerms writes
                    // the "unicode" attribute.
                    if (xtr.IsEmptyElement)
                    {
                        if (wasAlignmentTerm)
                            terms.Add(new Term("\"\"", TermType.Undefined, 0));
                        else if (wasNumberTerm)
                            terms.Add(new Term(";", TermType.Undefined, 0));
                        else
                            terms.Add(new Term("", TermType.Undefined, 0));
                        continue;
                    }
                    else
                        wasTermToEvaluate = true;
                }
                else if (xtr.NodeType == XmlNodeType.Element && xtr.Name == "before_eval")
                    substituteTerms.beforeEvalTerms = ReadRegionTranslate(xtr, gNamingType, endElement, ref substituteTerms, region);
                else if (xtr.NodeType == XmlNodeType.Element && xtr.Name == "after_eval")
                    substituteTerms.voidAfterTerms = ReadRegionTranslate(xtr, gNamingType, endElement, ref substituteTerms, region);
                else if (xtr.NodeType == XmlNodeType.Element && xtr.Name == "speed")
                {
                    // "no" gives NoOpt and "opt" gives AutoOpt; any other type, including none,
                    // gives MinOpt. The section's terms are then read recursively.
                    var typeTerm = xtr.GetAttribute("type");
                    switch (typeTerm)
                    {
                        case "no":
                            substituteTerms.SetOptimization(OptimizationType.NoOpt);
                            break;
                        case "opt":
                            substituteTerms.SetOptimization(OptimizationType.AutoOpt);
                            break;
                        default:
                            substituteTerms.SetOptimization(OptimizationType.MinOpt);
                            break;
                    }
                    substituteTerms.voidBeforeTerms = ReadRegionTranslate(xtr, gNamingType, endElement, ref substituteTerms, region);
                }
                else if (xtr.NodeType == XmlNodeType.EndElement && (xtr.Name.ToLower() == endElement || xtr.Name.ToLower() == "before_eval" || xtr.Name.ToLower() == "after_eval" || xtr.Name.ToLower() == "speed"))
                    break;
                
                // Text, or whitespace directly inside a just-opened term, is turned into one term
                // according to the stored type; a term with an unknown type adds nothing.
                if ((xtr.NodeType == XmlNodeType.Text) || (wasTermToEvaluate && xtr.NodeType == XmlNodeType.Whitespace)) {
                    wasTermToEvaluate = false;

                    switch (stateTerm)
                    {
                        // Literal text: string literals get their quotes back, and both ',' and
                        // '.' become the current decimal symbol. With ',' as the symbol, a right
                        // value "3.5" becomes ";3,5".
                        case "t":
                            string s = xtr.Value;
                            if (wasAlignmentTerm)
                                s = "\"" + s + "\"";
                            else if (wasNumberTerm)
                                    s = ";" + s.Replace(',', GlobalParams.DecimalSymbol).Replace('.', GlobalParams.DecimalSymbol);
                                else
                                    s = s.Replace(',', GlobalParams.DecimalSymbol).Replace('.', GlobalParams.DecimalSymbol);

                            // Protected literals are taken as unit names and changed to their name
                            // in the current setting.
                            if (wasSpecialTerm)
                                s = UnitDefinition.GetCurrentUnitName(s);
                            terms.Add(new Term(s, TermType.Undefined, 0));

                            break;
                        // Operators: ";" also sets NoOpt, a quote sets AutoOpt and becomes ";",
                        // "@=" becomes ":=", and "pow" becomes "^"; any other text is kept as is.
                        case "n":
                            string newOperator = xtr.Value;

                            if (xtr.Value == ";")
                                substituteTerms.SetOptimization(OptimizationType.NoOpt);
                            else if (xtr.Value == "\"")
                            {
                                substituteTerms.SetOptimization(OptimizationType.AutoOpt);
                                newOperator = ";";
                            }
                            else if (xtr.Value == "@=")
                                newOperator = ":=";
                            else if (xtr.Value == "pow")
                                newOperator = "^";

                            terms.Add(new Term(newOperator, TermType.Operator, stateTermChild));
                            break;
                        case "u":
                            string sU = xtr.Value;
                            if (wasAlignmentTerm)
                                sU = "\"" + sU + "\"";
                            else if (wasNumberTerm)
                                sU = ";" + sU.Replace(',', GlobalParams.DecimalSymbol).Replace('.', GlobalParams.DecimalSymbol);
                            else
                                sU = sU.Replace(',', GlobalParams.DecimalSymbol).Replace('.', GlobalParams.DecimalSymbol);

                            // Variables get the same quoting and decimal handling as literals.
                            // They are renamed from the file's naming to the current one when
                            // protected or when the file gave a naming value.
                            Term tempLink = new Term(sU, TermType.Variable, stateTermChild);
                            if (wasSpecialTerm || gNamingType != Guid.Empty) {
                                TermInfo.ChangeTermNamingType(tempLink, gNamingType, GlobalParams.NamingType);
                            }

                            terms.Add(tempLink);
                            break;
                        // A "describe" term becomes a function term with the stored child count.
                        case "describe":
                            terms.Add(new Term(xtr.Value, TermType.Function, stateTermChild));
                            break;
                    }

                }

            }

            return terms;
        }


        #endregion

        #region IPluginSaveFileTypes Members

        /// <summary>
        /// Writes the worksheet in the format of context.Extension and returns false for any
        /// extension other than the two handled.
        /// </summary>
        bool IPluginSaveFileTypes.SaveFileType(Stream stream, RegionsEnumerator e, FileContext context) {

            if (context.Extension == ".cws" || context.Extension == ".scz") {
                if (context.Extension == ".cws") {
                    // Plain files are written indented, straight to the destination stream.
                    SaveStreamRegions(stream, e, context, Formatting.Indented);
                }
                else if (context.Extension == ".scz") {
                    // Compressed files are first written unindented to memory; the buffer is
                    // rewound, compressed, and the compressed bytes are copied to the destination.
                    using (MemoryStream mstrm = new MemoryStream()) {
                        SaveStreamRegions(mstrm, e, context, Formatting.None);
                        mstrm.Position = 0;
                        using (MemoryStream cmstrm = DataCompression.Compress(mstrm)) {
                            cmstrm.WriteTo(stream);
                        }
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes the file element, with the header only when context.outside is set, then the
        /// regions from the enumerator. The writer is flushed but not closed, so the caller's
        /// stream stays open.
        /// </summary>
        private void SaveStreamRegions(Stream stream, RegionsEnumerator e, FileContext context, Formatting formatting) {
            XmlTextWriter writer = new XmlTextWriter(stream, Encoding.UTF8);
            // Indentation 0 combined with Indented formatting keeps one node per line but with no
            // leading spaces.
            if (formatting == Formatting.None) {
                writer.Indentation = 0;
            }
            writer.Formatting = Formatting.Indented;
            writer.WriteStartDocument(true);
            // The processing-instruction value does not contain "version", so ScanStreamRegions
            // just skips it when reading.
            writer.WriteProcessingInstruction("TalviMex", String.Concat("*ver.: ", GlobalParams.Info.Title, "; *date: ", GlobalParams.Info.Version.ToString(), "\""));
            writer.WriteStartElement("file");

            // The header is written only for a whole-file save; otherwise only regions are
            // written.
            if (context.outside) {
                writer.WriteStartElement("header");

                // State is written only for read-only sheets, as "false"; when the element is
                // absent, the reader leaves pageState unchanged.
                if (context.pageState == WorksheetEditStatus.ReadOnly)
                    writer.WriteElementString("state", (context.pageState != WorksheetEditStatus.ReadOnly).ToString().ToLower());
                if (!String.IsNullOrEmpty(context.Shortcut))
                    writer.WriteElementString("shortcut", context.Shortcut);

                // Languages are written from the last entry of AvailableLanguages to the first,
                // and only those present in MetaData. Keys are lower-cased here and upper-cased
                // again on reading.
                for (int i = GlobalParams.AvailableLanguages.GetLength(0) - 1; i >= 0; i--) {
                    string strLang = GlobalParams.AvailableLanguages[i, 0];
               
                    WorksheetInfo info;
                    if (context.MetaData.TryGetValue(strLang, out info)) {

                        writer.WriteStartElement("meta");
                        writer.WriteAttributeString("lang", strLang.ToLower());

                        if (!String.IsNullOrEmpty(info.Title))
                            writer.WriteElementString("title", info.Title);
                        if (!String.IsNullOrEmpty(info.Author))
                            writer.WriteElementString("author", info.Author);
                        if (!String.IsNullOrEmpty(info.Translator))
                            writer.WriteElementString("translator", info.Translator);
                        if (!String.IsNullOrEmpty(info.Description))
                            writer.WriteElementString("description", info.Description);
                        if (!String.IsNullOrEmpty(info.Company))
                            writer.WriteElementString("company", info.Company);
                        if (!String.IsNullOrEmpty(info.Keywords))
                            writer.WriteElementString("keywords", info.Keywords);

                        writer.WriteEndElement();
                    }
                }

                // Number settings are taken from the current global values, not from the file's
                // context; no naming element is written.
                writer.WriteStartElement("settings");
                writer.WriteElementString("digitsAfterDecimalPoint", GlobalParams.DecimalPlaces.ToString());
                writer.WriteElementString("exponentThreshold", GlobalParams.ExponentialThreshold.ToString());

                writer.WriteElementString("fractionDisplaceType",
                    (GlobalParams.FractionsTypeNumeric == FractionsType.Decimal) ? "decimal" :
                    (GlobalParams.FractionsTypeNumeric == FractionsType.Inline) ? "inline" :
                    "vertical");

                writer.WriteEndElement();

                // The page element carries the print layout that ScanStreamRegions reads under the
                // same names, with its own header and footer children.
                writer.WriteStartElement("page");
                writer.WriteAttributeString("active", context.PageModel.Active.ToString().ToLower());
                writer.WriteAttributeString("printAreas", context.PageModel.PrintAreas.ToString().ToLower());
                writer.WriteAttributeString("simple", context.PageModel.SimpleEqualsOnly.ToString().ToLower());

                writer.WriteStartElement("size");
                writer.WriteAttributeString("paperid", context.PageModel.PaperId.ToString());
                writer.WriteAttributeString("orientation", context.PageModel.Orientation.ToString());
                writer.WriteAttributeString("width", context.PageModel.Size.Width.ToString());
                writer.WriteAttributeString("height", context.PageModel.Size.Height.ToString());
                writer.WriteEndElement();

                writer.WriteStartElement("margins");
                writer.WriteAttributeString("left", context.PageModel.Margins.Left.ToString());
                writer.WriteAttributeString("right", context.PageModel.Margins.Right.ToString());
                writer.WriteAttributeString("top", context.PageModel.Margins.Top.ToString());
                writer.WriteAttributeString("bottom", context.PageModel.Margins.Bottom.ToString());
                writer.WriteEndElement();

                // This page header nests inside page, so the reader's page loop handles it, not
                // the file-header branch.
                writer.WriteStartElement("header");
                writer.WriteAttributeString("alignment", context.PageModel.Header.Alignment.ToString());
                writer.WriteAttributeString("color", TalviMex.Manager.GlobalParams.ColorToWebColor(context.PageModel.Header.Color));
                writer.WriteString(context.PageModel.Header.Text);
                writer.WriteEndElement();

                writer.WriteStartElement("footer");
                writer.WriteAttributeString("alignment", context.PageModel.Footer.Alignment.ToString());
                writer.WriteAttributeString("color", TalviMex.Manager.GlobalParams.ColorToWebColor(context.PageModel.Footer.Color));
                writer.WriteString(context.PageModel.Footer.Text);
                writer.WriteEndElement();

                writer.WriteEndElement();

                // The host's own entry comes first and the referenced plugins follow. On reading,
                // the host GUID sets the parsing version and the others are checked against
                // installed plugins.
                writer.WriteStartElement("plugins");

                writer.WriteStartElement("plugin");
                writer.WriteAttributeString("name", GlobalParams.Info.Title);
                writer.WriteAttributeString("version", GlobalParams.Info.Version.ToString());
                writer.WriteAttributeString("guid", GlobalParams.Info.PublicGuid.ToString());
                writer.WriteEndElement();

                foreach (AssemblyInfo info in context.References) {
                    writer.WriteStartElement("plugin");
                    writer.WriteAttributeString("name", info.Title);
                    writer.WriteAttributeString("version", info.Version.ToString());
                    writer.WriteAttributeString("guid", info.PublicGuid.ToString());
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();

                // The debugging marker is written only while debugging is on.
                if (GlobalParams.Debug) {
                    writer.WriteStartElement("debugging");
                    writer.WriteAttributeString("test", "true");
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }

            // A fresh context whose Language is set before each translated element is written.
            FileParsingContext parsingContext = new FileParsingContext();
            // Positions are saved relative to regionsStartPoint.
            SaveStreamRegions(writer, e, parsingContext, 0, context.regionsStartPoint);

            writer.WriteEndElement();
            writer.Flush();
        }

        /// <summary>
        /// Writes one regions element for the enumerator's next region, then calls itself for the
        /// next, and returns once the enumerator is exhausted. A start area writes its contained
        /// regions through a nested call inside its own regions element. That call returns after
        /// the end area, which does not recurse.
        /// </summary>
        private void SaveStreamRegions(XmlTextWriter writer, RegionsEnumerator e, FileParsingContext parsingContext, int level, Point startPoint) {
            if (!e.MoveNext())
                return;
            
            int factor = (int)GlobalParams.ScreenResolutionFactor;
            bool regionIncreaseOverride = false;
            RegionBase region = e.Current;
            writer.WriteStartElement("regions");
            writer.WriteAttributeString("paperid", Convert.ToString(e.CurrentIndex));
            // Areas are saved without left, width and height, which the reader then treats as 0.
            if (!(region is AreaRegion)) // position is redundant for areas in old verions
                writer.WriteAttributeString("left", Convert.ToString((region.Location.X - startPoint.X) / factor));
            writer.WriteAttributeString("top", Convert.ToString((region.Location.Y - startPoint.Y) / factor));
            if (!(region is AreaRegion)) {// size is redundant for areas in old versions
                writer.WriteAttributeString("width", Convert.ToString(region.BaseSize.Width / factor));
                writer.WriteAttributeString("height", Convert.ToString(region.BaseSize.Height / factor));
            }
            // Border is written only when it is on, matching the reader's default of false.
            if (region.Border)
                writer.WriteAttributeString("border", region.Border.ToString().ToLower());
                
            writer.WriteAttributeString("color", TalviMex.Manager.GlobalParams.ColorToWebColor(region.TextColor));
            writer.WriteAttributeString("back", TalviMex.Manager.GlobalParams.ColorToWebColor(region.BackColor));

            if (region is AreaRegion) {
                writer.WriteStartElement("area");

                // A single area is complete in one element, with collapse always "true" and its
                // titles.
                if (((AreaRegion)region).Single) {
                        
                    writer.WriteAttributeString("single", "true");
                    writer.WriteAttributeString("collapse", "true");
                    WriteAreaContents((AreaRegion)region, writer, parsingContext);
                    writer.WriteEndElement();

                } else if (((AreaRegion)region).Top) {
                    writer.WriteAttributeString("collapse", ((AreaRegion)region).Collapsed.ToString().ToLower());
                    if (!((AreaRegion)region).Evaluable)
                        writer.WriteAttributeString("editable", "false");

                    // After the area element closes, the recursive call writes the contained
                    // regions as children of this regions element, up to and including the end
                    // area.
                    if (String.IsNullOrEmpty(((AreaRegion)region).Password)) {
                        WriteAreaContents((AreaRegion)region, writer, parsingContext);
                        writer.WriteEndElement();

                        SaveStreamRegions(writer, e, parsingContext, ++level, startPoint);
                    }
                    else {
                        // For a password area, the contained regions go into a separate XML
                        // document instead of this one. That document is archived with the
                        // Password value as its entry name and written as Base64 CDATA after the
                        // area element.
                        writer.WriteAttributeString("password", "true");
                        WriteAreaContents((AreaRegion)region, writer, parsingContext);
                        writer.WriteEndElement();

                        using (MemoryStream xtw = new MemoryStream()) {
                            using (XmlTextWriter xt = new XmlTextWriter(xtw, Encoding.UTF8)) {
                                xt.WriteStartDocument(true);
                                xt.WriteStartElement("file");
                                // This call consumes the enumerator through the end area, so the
                                // outer recursion continues with the region after it.
                                SaveStreamRegions(xt, e, parsingContext, ++level, startPoint);
                                xt.WriteEndElement();
                                xt.Flush();

                                xtw.Flush();
                                xtw.Position = 0;
                                
                                using (MemoryStream outputarchive = new MemoryStream()) {
                                    byte[] output;
                                    using (Archiver archive = Archiver.Create(outputarchive, String.Empty)) {
                                        archive.AddStream(((AreaRegion)region).Password, xtw, DateTime.Now, String.Empty);
                                        archive.Flush();
                                        
                                        outputarchive.Flush();
                                        outputarchive.Position = 0;

                                        // The whole archive is read back into a byte array, which
                                        // is then Base64-encoded into the outer document.
                                        output = new byte[outputarchive.Length];
                                        outputarchive.Read(output, 0, output.Length);
                                    }
                                    writer.WriteCData(Convert.ToBase64String(output));
                                }
                            }
                        }
                    }
                    
                }
                else {
                    // The end area sets regionIncreaseOverride so that no next region is written
                    // from here, letting the call that wrote the start area resume.
                    writer.WriteAttributeString("end", "true");
                    writer.WriteEndElement();
                    regionIncreaseOverride = true;
                }

            } else {
                // For editable-text regions, "speed" on the regions element holds the font height
                // with the standard decimal symbol; ScanStreamRegions reads it as font height.
                if (region is IRegionWithEditableText)
                    writer.WriteAttributeString("speed", region.FontHeight.ToString().Replace(GlobalParams.DecimalSymbolSystem, GlobalParams.DecimalSymbolStandard));
                if (region as IRegionWithInputData != null && !((IRegionWithInputData)region).InputDataVisibility)
                    writer.WriteAttributeString("inputData", ((IRegionWithInputData)region).InputDataVisibility.ToString());

                // Translatable regions are written as one element per language inside one regions
                // element; the reader merges them back into a single region.
                if (region is RegionTranslatable) {
                    RegionTranslatable regionTrans = (RegionTranslatable)region;
                    for (int i = GlobalParams.AvailableLanguages.GetLength(0) - 1; i >= 0; i--) {
                        if (regionTrans.ContainsTranslationValue(GlobalParams.AvailableLanguages[i, 0])) {
                            writer.WriteStartElement(Worksheet.AssemblyFileName(region));
                            writer.WriteAttributeString("lang", GlobalParams.AvailableLanguages[i, 0].ToLower());
                            parsingContext.Language = GlobalParams.AvailableLanguages[i, 0];
                            regionTrans.ToXml(writer, parsingContext);
                            writer.WriteEndElement();
                        }
                    }
                }
                else if (region is RegionEvaluable) {
                    RegionEvaluable regionEval = (RegionEvaluable)region;
                    writer.WriteStartElement(Worksheet.AssemblyFileName(region));
                
                    // The optimization is written as a number only when the terms contain no ";"
                    // operator of two children and the setting is not AutoOpt; ReadRegionTranslate
                    // restores it from the terms otherwise.
                    if (Expression.IndexOf(regionEval.Terms, new Term[] { new Term(";", TermType.Operator, 2) }) == -1 && regionEval.Optimization != OptimizationType.AutoOpt)
                        writer.WriteAttributeString("speed", ((int)regionEval.Optimization).ToString());
                    if (!regionEval.Evaluable)
                        writer.WriteAttributeString("editable", regionEval.Evaluable.ToString().ToLower());
                    if (regionEval.ErrorId != Errors.Ok)
                        writer.WriteAttributeString("error", ((int)regionEval.ErrorId).ToString());

                    // The order matters: the region's own XML, then descriptions per language,
                    // then the term sections, matching the order in which FromXml and
                    // ReadRegionTranslate read them.
                    region.ToXml(writer, parsingContext);
                        
                    if (regionEval.Description != null) {
                        for (int i = GlobalParams.AvailableLanguages.GetLength(0) - 1; i >= 0; i--) {
                            if (regionEval.Description.ContainsTranslationValue(GlobalParams.AvailableLanguages[i, 0])) {
                                writer.WriteStartElement("description");
                                writer.WriteAttributeString("active", regionEval.ShowDescription.ToString().ToLower());
                                writer.WriteAttributeString("position", regionEval.DescriptionPosition.ToString());
                                writer.WriteAttributeString("lang", GlobalParams.AvailableLanguages[i, 0].ToLower());
                                parsingContext.Language = GlobalParams.AvailableLanguages[i, 0];
                                regionEval.Description.ToXml(writer, parsingContext);
                                writer.WriteEndElement();
                            }
                        }
                    }
                    WriteRegionTranslate(writer, e, regionEval.Terms);
                    writer.WriteEndElement();
                }
                else {
                    writer.WriteStartElement(Worksheet.AssemblyFileName(region));
                    region.ToXml(writer, parsingContext);
                    writer.WriteEndElement();
                }
            }

            // Closes this region's regions element; unless it was an end area, the next region is
            // written as a sibling.
            writer.WriteEndElement();
            if (!regionIncreaseOverride)
                SaveStreamRegions(writer, e, parsingContext, level, startPoint);
        }
        /// <summary>
        /// Writes one title element per language in which the area's label has text, from the last
        /// language to the first.
        /// </summary>
        private void WriteAreaContents(AreaRegion region, XmlTextWriter writer, FileParsingContext parsingContext) {
            RegionTranslatable regionLabel = region.LabelRegion;
            for (int i = GlobalParams.AvailableLanguages.GetLength(0) - 1; i >= 0; i--) {
                if (regionLabel.ContainsTranslationValue(GlobalParams.AvailableLanguages[i, 0])) {
                    writer.WriteStartElement("title");
                    writer.WriteAttributeString("lang", GlobalParams.AvailableLanguages[i, 0].ToLower());
                    parsingContext.Language = GlobalParams.AvailableLanguages[i, 0];
                    regionLabel.ToXml(writer, parsingContext);
                    writer.WriteEndElement();
                }
            }
        }

        /// <summary>
        /// Splits the terms at a trailing "," operator into after_eval and then at a trailing ";"
        /// operator into speed, writing the rest as before_eval; ScanStreamRegions joins them back
        /// with the same operators. It reads the last element, so the term array must not be empty.
        /// </summary>
        private void WriteRegionTranslate(XmlTextWriter writer, RegionsEnumerator e, Term[] terms) {
            Term[] afterEvalTerms = new Term[0];
            if (terms[terms.Length - 1] == new Term(",", TermType.Operator, 2)) {
                var splitAfterEvalTerms = Expression.Split(terms, terms.Length - 1);
                terms = splitAfterEvalTerms[0];
                afterEvalTerms = splitAfterEvalTerms[1];
            }

            Term[] voidTerms = new Term[0];
            if (terms[terms.Length - 1] == new Term(";", TermType.Operator, 2)) {
                var splitTerms = Expression.Split(terms, terms.Length - 1);
                terms = splitTerms[0];
                voidTerms = splitTerms[1];
            }

            writer.WriteStartElement("before_eval");
            WriteTerms(writer, e, terms);
            writer.WriteEndElement();

            // An after_eval part holding only one empty undefined term is not written.
            if (afterEvalTerms.Length > 0) {
                if (!(afterEvalTerms.Length == 1 && afterEvalTerms[0] == new Term("", TermType.Undefined, 0))) {
                    writer.WriteStartElement("after_eval");
                    WriteTerms(writer, e, afterEvalTerms);
                    writer.WriteEndElement();
                }
            }

            if (voidTerms.Length > 0) {
                writer.WriteStartElement("speed");
                // Written under the names ReadRegionTranslate reads: "no", "opt", and any other for MinOpt.
                OptimizationType optimization = ((RegionEvaluable)e.Current).Optimization;
                writer.WriteAttributeString("type", optimization == OptimizationType.NoOpt ? "no" : optimization == OptimizationType.AutoOpt ? "opt" : "min");

                WriteTerms(writer, e, voidTerms);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes each term as a "term" element whose type ("t", "n", "u", "describe"), cntn,
        /// protected and unicode attributes tell ReadRegionTranslate how to rebuild it.
        /// </summary>
        private void WriteTerms(XmlTextWriter writer, RegionsEnumerator e, Term[] terms) {
            for (int i = 0; i < terms.Length; i++) {

                writer.WriteStartElement("term");
                bool isString = false;
                bool isLeft = false;
                bool isRight = false;
                TermInfo terminfo = null;
                UnitDefinition unitdef = null;

                switch (terms[i].Type) {
                    // Undefined terms: quoted text is flagged as a string and text starting with
                    // ";" as a right value. Protection is checked through UnitDefinition for terms
                    // the sheet does not define itself.
                    case TermType.Undefined:
                        writer.WriteAttributeString("type", "t");
                        isString = !String.IsNullOrEmpty(terms[i].Text) && terms[i].Text.Length >= 2
                            && terms[i].Text.StartsWith("\"") && terms[i].Text.EndsWith("\"");
                        isRight = !String.IsNullOrEmpty(terms[i].Text) && terms[i].Text.Length >= 1
                            && terms[i].Text.StartsWith(";");

                        isLeft = !Worksheet.IsDefinedByUser(e, terms[i], e.CurrentIndex) && UnitDefinition.IsUnitPreserved(terms[i], ref unitdef);
                        // Only right values that are not preserved units get protected="false";
                        // any other undefined term is read back as protected.
                        if (isRight && !isLeft)
                            writer.WriteAttributeString("protected", "false");
                        break;
                    case TermType.Operator:
                        writer.WriteAttributeString("type", "n");
                        writer.WriteAttributeString("cntn", terms[i].ChildCount.ToString());
                        break;
                    case TermType.Variable:
                        writer.WriteAttributeString("type", "u");
                        // A variable the user has not defined, and that is a preserved name in the
                        // current naming, is marked protected.
                        isLeft = !Worksheet.IsDefinedByUser(e, terms[i], e.CurrentIndex) && TermInfo.IsPreserved(terms[i], GlobalParams.NamingType, out terminfo);
                        if (isLeft)
                            writer.WriteAttributeString("protected", "true");
                        writer.WriteAttributeString("cntn", terms[i].ChildCount.ToString());

                        isString = !String.IsNullOrEmpty(terms[i].Text) && terms[i].Text.Length >= 2
                            && terms[i].Text.StartsWith("\"") && terms[i].Text.EndsWith("\"");
                        isRight = !String.IsNullOrEmpty(terms[i].Text) && terms[i].Text.Length >= 1
                            && terms[i].Text.StartsWith(";");
                        break;
                    case TermType.Function:
                        writer.WriteAttributeString("type", "describe");
                        writer.WriteAttributeString("cntn", terms[i].ChildCount.ToString());
                        break;
                }

                string s;
                // NameGuid is cleared just long enough to read the name in its neutral naming,
                // then set back to the current one; ReadRegionTranslate converts it again on
                // loading.
                if (terminfo != null) {
                    terminfo.NameGuid = Guid.Empty;
                    s = terminfo.Text;
                    terminfo.NameGuid = GlobalParams.NamingType;
                }
                else if (unitdef != null)
                    s = unitdef.GetDefaultName();
                else
                    s = terms[i].Text;

                // The quotes are stripped and unicode="text" records them: "\"abc\"" is written as
                // abc.
                if (isString) {
                    writer.WriteAttributeString("unicode", "text");
                    writer.WriteString(s.Substring(1, s.Length - 2));
                }
                else if (isRight) {
                    writer.WriteAttributeString("unicode", "right");
                    // The leading ";" is dropped and the decimal symbol is standardized: with ','
                    // as the symbol, ";3,5" is written as 3.5 with unicode="right".
                    writer.WriteString(s.Substring(1).Replace(GlobalParams.DecimalSymbol, GlobalParams.DecimalSymbolStandard));
                }
                else {
                    writer.WriteString(s.Replace(GlobalParams.DecimalSymbol, GlobalParams.DecimalSymbolStandard));
                }

                writer.WriteEndElement();
            }
        }

        #endregion

        #region IPluginHandleFileTypes Members

        /// <summary>
        /// Null until IPlugin.Initialize has run.
        /// </summary>
        FileType[] IPluginHandleFileTypes.FileTypesHandled {
            get {
                return this.handleTypes;
            }
        }

        #endregion

        #region IPlugin Members

        AssemblyInfo[] IPlugin.Dependences {
            get {
                return this.dependences;
            }
        }

        /// <summary>
        /// Sets the dependency list and declares ".cws" and ".scz" as file types that this plugin
        /// both opens and saves.
        /// </summary>
        void IPlugin.Initialize() {
            // The only dependency declared is the host program (GlobalParams.Info's GUID) from version 0.90.
            this.dependences = new AssemblyInfo[] { new AssemblyInfo("TalviMex.Manager", new Version(0, 90), new Guid("2a2c1842-e921-404c-8a25-2ddf13b8fc5c")) };
            this.handleTypes = new FileType[] {
                new FileType(
                    "CalcSaveFile", 
                    new string[]{ ".cws" }, 
                    FileBehavior.Open | FileBehavior.Save),
                new FileType(
                    "CompressedSheetFile", 
                    new string[]{ ".scz" }, 
                    FileBehavior.Open | FileBehavior.Save)
            };
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Holds no resources, so there is nothing to release.
        /// </summary>
        void IDisposable.Dispose() {
            
        }

        #endregion

        private sealed partial class SubstituteTermsGroup {
            /// <summary>
            /// Carries what ReadRegionTranslate gathers while a region is read: the terms of
            /// before_eval, after_eval (voidAfterTerms) and speed (voidBeforeTerms), plus any
            /// optimization found. The lists start empty, so the merge in ScanStreamRegions works
            /// when a section is absent.
            /// </summary>
            private OptimizationType optimization;
            public bool bOptimizationRead;
            public List<Term> beforeEvalTerms = new List<Term>();
            public List<Term> voidAfterTerms = new List<Term>();
            public List<Term> voidBeforeTerms = new List<Term>();
            public string text = String.Empty;

            public SubstituteTermsGroup() {}
        }

    }

}
