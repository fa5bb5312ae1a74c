/*
 * Describes a file type by description, extensions and behavior, all fixed at construction because
 * the setters are private.
 */
using System;

namespace TalviMex.Control {
	public class FileType {
		private string description;
		private string[] extensions;
		private FileBehavior behavior;

		public FileType(string description, string[] extensions, FileBehavior behavior) {
			this.Description = description;
			this.Extensions = extensions;
			this.Behavior = behavior;
		}
		
		public string Description {
			get { return description; }
			private set { description = value; }
		}

		public string[] Extensions {
			get { return extensions; }
			private set { extensions = value; }
		}

		public FileBehavior Behavior{
			get { return behavior; }
			private set { behavior = value; }
		}
		
		/// <summary>
		/// Prefixes each extension with '*' and joins them with ';', so {".txt", ".log"} gives
		/// "*.txt;*.log"; an empty array gives an empty string.
		/// </summary>
		public string JoinExtensions(){
			string extList = string.Empty;
			foreach (string ext in Extensions) extList += "*" + ext + ";";
			return extList.TrimEnd(';');
		}
	}
}
