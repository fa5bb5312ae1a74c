using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;

using TalviMex.Manager;
using res = TalviMex.Resources.Manager;

namespace TalviMex.Control
{
	/// <summary>
	/// Context of file actions.
	/// </summary>
	public class FileContext : ActionContext
	{
		/// <summary>
		/// Indicates that file must be loaded only for get information.
		/// </summary>
		[Obsolete("Only for internal use! Will be removed in future.")]
		public bool infoOnly;
		[Obsolete("Only for internal use! Will be removed in future.")]
		public bool outside = true;

		[Obsolete("Only for internal use! Will be removed in future.")]
		public WorksheetEditStatus pageState;
		[Obsolete("Only for internal use! Will be removed in future.")]
		public Point regionsStartPoint = Point.Empty;

		/// <summary>
		/// URL to help page.
		/// </summary>
		[Obsolete("Only for internal use! Will be removed in future.")]
		public string homeFile;
		[Obsolete("Only for internal use! Will be removed in future.")]
		public string backFile;
		/// <summary>
		/// Sheet's inner shortcut.
		/// </summary>
		[Obsolete("Only for internal use! Will be removed in future.")]
		public string Shortcut = String.Empty;
		[Obsolete("Only for internal use! Will be removed in future.")]
		public int currentDelta;

		private Dictionary<string, WorksheetInfo> metaData;
		private PageModel pageModel;
		private string fullName;
		private string name;
		private string directoryName;
		private string extension;
		private Point cursorLocation;
		private Size worksheetSize;
		private List<Definition> absoluteDefinitions;
		private List<AssemblyInfo> references;

		/// <summary>
		/// Create file context.
		/// </summary>
		/// <param name="fullName">Full name of a file.</param>
		public FileContext(string fullName)
		{
			// The path is stored exactly as given, even null or empty; in that case Name,
			// DirectoryName and Extension stay null.
			this.SetFullName(fullName);

			if (!String.IsNullOrEmpty(fullName))
			{
				// Only the platform directory separator is searched. With none found, separator +
				// 1 is 0, so Name is the whole string and DirectoryName stays null. For example,
				// "C:\a\b.x" gives Name "b.x" and DirectoryName "C:\a\", which keeps the trailing
				// separator.
				int separator = fullName.LastIndexOf(Path.DirectorySeparatorChar);
				this.SetName(fullName.Substring(separator + 1));
				if (separator != -1)
					this.SetDirectoryName(fullName.Substring(0, separator + 1));
			}

			if (!String.IsNullOrEmpty(fullName))
			{
				// The extension is located by the last occurrence of the sheet extension resource
				// string, not by the last dot. It runs from there to the end of the path and is
				// lowercased. Extension stays null when the path lacks that string.
				int extensionIndex = fullName.LastIndexOf(res.Strings.SheetFileMainExt);
				if (extensionIndex != -1)
					this.SetExtension(fullName.Substring(extensionIndex).ToLower());
			}

			// AbsoluteDefinitions is not set here and starts as null, while the other collections
			// start empty.
			this.MetaData = new Dictionary<string, WorksheetInfo>();
			this.PageModel = new PageModel(GlobalParams.PageModel);
			this.References = new List<AssemblyInfo>();
			this.CursorLocation = Point.Empty;
		}

		/// <summary>
		/// Gets or sets metadata collection.
		/// </summary>
		/// <value>Metadata.</value>
		public Dictionary<string, WorksheetInfo> MetaData
		{
			get
			{
				return this.metaData;
			}
			set
			{
				this.metaData = value;
			}
		}

		/// <summary>
		/// Gets or sets page model for this worksheet.
		/// </summary>
		/// <value>Page model.</value>
		/// <remarks>
		/// In method LoadFile should use this value as default, not GlobalParams.PageModel.
		/// </remarks>
		public PageModel PageModel
		{
			get
			{
				return this.pageModel;
			}
			set
			{
				this.pageModel = value;
			}
		}

		/// <summary>
		/// Gets filename or url.
		/// </summary>
		public string FullName
		{
			get
			{
				return this.fullName;
			}
		}

		/// <summary>
		/// The path parts have private setters, so they are fixed once the constructor finishes.
		/// </summary>
		private void SetFullName(string value)
		{
			this.fullName = value;
		}

		/// <summary>
		/// Gets the filename.
		/// </summary>
		public string Name
		{
			get
			{
				return this.name;
			}
		}

		private void SetName(string value)
		{
			this.name = value;
		}

		/// <summary>
		/// Gets directory path.
		/// </summary>
		public string DirectoryName
		{
			get
			{
				return this.directoryName;
			}
		}

		private void SetDirectoryName(string value)
		{
			this.directoryName = value;
		}

		/// <summary>
		/// Gets file extension.
		/// </summary>
		public string Extension
		{
			get
			{
				return this.extension;
			}
		}

		private void SetExtension(string value)
		{
			this.extension = value;
		}

		/// <summary>
		/// Gets and sets cursor location.
		/// </summary>
		public Point CursorLocation
		{
			get
			{
				return this.cursorLocation;
			}
			set
			{
				this.cursorLocation = value;
			}
		}

		/// <summary>
		/// Gets and sets worksheet size.
		/// </summary>
		public Size WorksheetSize
		{
			get
			{
				return this.worksheetSize;
			}
			set
			{
				this.worksheetSize = value;
			}
		}

		/// <summary>
		/// Gets and sets a collection absolute definitions (or null).
		/// </summary>
		public List<Definition> AbsoluteDefinitions
		{
			get
			{
				return this.absoluteDefinitions;
			}
			set
			{
				this.absoluteDefinitions = value;
			}
		}

		/// <summary>
		/// Gets and sets references collection (or null).
		/// </summary>
		public List<AssemblyInfo> References
		{
			get
			{
				return this.references;
			}
			set
			{
				this.references = value;
			}
		}
	}
}
