using System.Xml;
using TalviMex.Manager;

namespace TalviMex.Control
{
    /// <summary>
    /// The members that the worksheet file plugin (008) calls on the area bar under its later name
    /// AreaRegion: the area's name and its title in each language.
    /// </summary>
    public partial class AreaControl
    {
        private AreaLabel labelRegion;

        /// <summary>The name of the area, shown on its bar; empty when it has none.</summary>
        public string Label { get; set; } = string.Empty;

        /// <summary>The title of the area in each language; the shown one becomes Label.</summary>
        public RegionTranslatable LabelRegion
        {
            get
            {
                if (labelRegion == null)
                    labelRegion = new AreaLabel(this);
                return labelRegion;
            }
        }

        /// <summary>
        /// The title of an area: one text per language, written as the element's text in the
        /// language of the parsing context and read back under the element's lang attribute.
        /// </summary>
        private sealed class AreaLabel : RegionTranslatable
        {
            private readonly AreaControl area;

            public AreaLabel(AreaControl area)
            {
                this.area = area;
            }

            protected override void LanguageChange(object value)
            {
                area.Label = value == null ? string.Empty : value.ToString();
            }

            public override void ToXml(XmlTextWriter writer, FileParsingContext parsingContext)
            {
                object value = GetTranslationValue(parsingContext.Language);
                writer.WriteString(value == null ? string.Empty : value.ToString());
            }

            /// <summary>Reads the text of the element; the reader ends on its end tag.</summary>
            public override void FromXml(XmlTextReader reader, FileParsingContext parsingContext)
            {
                string lang = reader.GetAttribute("lang");
                if (string.IsNullOrEmpty(lang))
                    lang = GlobalParams.CurLang3Letter;
                SetTranslationValue(reader.ReadString(), lang.ToUpper());
            }
        }
    }
}
