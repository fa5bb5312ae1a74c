/*
 * Writes a text region's text as one p element per language that has text, each carrying the
 * region's formatting and link, then reads those elements back the same way. Both directions pass
 * on to the base class last, after the p elements.
 */
using System;
using System.Xml;
using TalviMex.Manager;

namespace TalviMex.Control
{
    /// <summary>
    /// The text region's content in the files of the worksheet file plugin (008): one p element
    /// per language, with the same attributes as CanvasControl.SaveToXML writes.
    /// </summary>
    public partial class TextControl
    {
        public override void ToXml(XmlTextWriter writer, FileParsingContext parsingContext)
        {
            // Languages go out in reverse order of the table rows; only column 0, the language
            // code, is used.
            for (int i = GlobalParams.AvailableLanguages.GetLength(0) - 1; i >= 0; i--)
            {
                string textField = GetText(GlobalParams.AvailableLanguages[i, 0]);
                if (string.IsNullOrEmpty(textField))
                    continue;
                writer.WriteStartElement("p");
                // Written lower-case; FromXml upper-cases it again to match the table.
                writer.WriteAttributeString("lang", GlobalParams.AvailableLanguages[i, 0].ToLower());
                if (Bold) writer.WriteAttributeString("bold", "true");
                if (Underline) writer.WriteAttributeString("underline", "true");
                if (Italic) writer.WriteAttributeString("italic", "true");
                if (!string.IsNullOrEmpty(link)) writer.WriteAttributeString("href", link);
                if (!string.IsNullOrEmpty(FontName)) writer.WriteAttributeString("font-name", FontName);
                writer.WriteString(textField);
                writer.WriteEndElement();
            }
            base.ToXml(writer, parsingContext);
        }

        /// <summary>Reads the p elements up to the end of the region's element.</summary>
        public override void FromXml(XmlTextReader reader, FileParsingContext parsingContext)
        {
            // The region's own element name, kept before Read moves on, marks where this region's
            // content ends.
            string endElement = reader.Name;
            // An empty element has no end tag to stop the loop, so there is nothing to read.
            if (reader.IsEmptyElement)
                return;
            while (reader.Read())
            {
                reader.MoveToContent();
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "p")
                {
                    string lang = reader.GetAttribute("lang");
                    // A p without lang is taken as the current language's text.
                    lang = string.IsNullOrEmpty(lang) ? GlobalParams.CurLang3Letter : lang.ToUpper();
                    // Convert.ToBoolean(null) is false, so a missing attribute means off.
                    Bold = Convert.ToBoolean(reader.GetAttribute("bold"));
                    Underline = Convert.ToBoolean(reader.GetAttribute("underline"));
                    Italic = Convert.ToBoolean(reader.GetAttribute("italic"));
                    // No href is no link: the region's empty link, not null.
                    link = reader.GetAttribute("href") ?? "";
                    // Without font-name the region keeps its current font.
                    if (!string.IsNullOrEmpty(reader.GetAttribute("font-name")))
                        FontName = reader.GetAttribute("font-name");
                    SetText(reader.ReadString(), lang);
                }
                else if (reader.NodeType == XmlNodeType.EndElement && reader.Name == endElement)
                    break;
            }
            // Picks the shown text only once every language's text is stored.
            SetCurrentText();
            base.FromXml(reader, parsingContext);
        }
    }
}
