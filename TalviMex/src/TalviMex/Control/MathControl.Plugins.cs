using System;
using System.Collections.Generic;
using System.Xml;
using TalviMex.Manager;

namespace TalviMex.Control
{
    /// <summary>
    /// The math region's content in the files of the worksheet file plugin (008): its settings as
    /// attributes (as CanvasControl.SaveToXML names them) and its terms, in RPN order, one
    /// e element each.
    /// </summary>
    public partial class MathControl
    {
        public override void ToXml(XmlTextWriter writer, FileParsingContext parsingContext)
        {
            switch (fraction_type)
            {
                case FractionsType.Auto: writer.WriteAttributeString("fraction-type", "auto"); break;
                case FractionsType.Fraction: writer.WriteAttributeString("fraction-type", "fraction"); break;
                case FractionsType.Decimal: writer.WriteAttributeString("fraction-type", "none"); break;
            }
            if (!Evaluate)
                writer.WriteAttributeString("evaluate", "false");
            writer.WriteAttributeString("optimize", ((int)Optimize).ToString());
            if (errorId != Errors.NoError)
                writer.WriteAttributeString("error", ((int)errorId).ToString());
            if (Terms != null)
                foreach (Term term in Terms)
                {
                    writer.WriteStartElement("e");
                    writer.WriteAttributeString("type", ((byte)term.Type).ToString());
                    writer.WriteAttributeString("args", term.ChildCount.ToString());
                    writer.WriteString(term.Text.Replace(GlobalParams.DecimalSymbol, GlobalParams.DecimalSymbolStandard));
                    writer.WriteEndElement();
                }
            base.ToXml(writer, parsingContext);
        }

        /// <summary>Reads the settings and the e elements up to the end of the region's element.</summary>
        public override void FromXml(XmlTextReader reader, FileParsingContext parsingContext)
        {
            string endElement = reader.Name;
            // The file's settings (its decimal places, exponent threshold and fraction mode) hold
            // for the region unless it states its own fraction mode.
            DecimalPlaces = parsingContext.DecimalPlaces;
            ExponentialThreshold = parsingContext.ExponentialThreshold;
            switch (reader.GetAttribute("fraction-type"))
            {
                case "auto": fraction_type = FractionsType.Auto; break;
                case "fraction": fraction_type = FractionsType.Fraction; break;
                case "none": fraction_type = FractionsType.Decimal; break;
                default: fraction_type = parsingContext.FractionType; break;
            }
            if (!string.IsNullOrEmpty(reader.GetAttribute("evaluate")))
                Evaluate = Convert.ToBoolean(reader.GetAttribute("evaluate"));
            if (!string.IsNullOrEmpty(reader.GetAttribute("optimize")))
                Optimize = (OptimizationType)Convert.ToInt32(reader.GetAttribute("optimize"));
            if (!string.IsNullOrEmpty(reader.GetAttribute("error")))
            {
                errorId = (Errors)Convert.ToInt32(reader.GetAttribute("error"));
                ErrorText = EvaluationException.GetErrorText(errorId);
            }
            List<Term> terms = new List<Term>();
            if (!reader.IsEmptyElement)
                while (reader.Read())
                {
                    reader.MoveToContent();
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "e")
                    {
                        TermType type = (TermType)Convert.ToByte(reader.GetAttribute("type"));
                        int args = Convert.ToInt32(reader.GetAttribute("args"));
                        // ReadString stops on the end tag, so an empty value gives an empty term.
                        string text = reader.ReadString().Replace(GlobalParams.DecimalSymbolStandard, GlobalParams.DecimalSymbol);
                        terms.Add(new Term(text, type, args));
                    }
                    else if (reader.NodeType == XmlNodeType.EndElement && reader.Name == endElement)
                        break;
                }
            Terms = terms.ToArray();
            base.FromXml(reader, parsingContext);
        }
    }
}
