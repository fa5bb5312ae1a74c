/*
 * Holds settings gathered while parsing a file, as plain properties on top of ActionContext, with
 * no validation.
 */
using System;
using TalviMex.Manager;

namespace TalviMex.Control {
	public class FileParsingContext : ActionContext  {
		private int decimalPlaces;
		private int exponentialThreshold;
		private FractionsType fractionType;
		private string language;
		private Version version;
		
		/// <summary>
		/// Language defaults to the current global three-letter language and Version to a new
		/// instance; the two int settings start at zero.
		/// </summary>
		public FileParsingContext() {
			Language = GlobalParams.CurLang3Letter;
			Version = new Version();
		}
		
		public int DecimalPlaces {
			get { return decimalPlaces; }
			set { decimalPlaces = value; }
		}
		
		public int ExponentialThreshold{
			get { return exponentialThreshold; }
			set { exponentialThreshold = value; }
		}
		
		public FractionsType FractionType{
			get { return fractionType; }
			set { fractionType = value; }
		}
		
		public string Language {
			get { return language; }
			set { language = value; }
		}
		
		public Version Version {
			get { return version; }
			set { version = value; }
		}
	}
}
