/*
 * Represents one entry of an assistance list: a function, variable, unit or snippet name, with its
 * origin, description and, for functions, its parameter terms and answer. Each constructor fills
 * the fields and then calls Init. Init detects a unit by a leading apostrophe and builds the fonts
 * that OnPaint and the width properties use. Text hides that apostrophe and can append the child
 * count, and sorting, equality and painting all work from Text. OnPaint draws the name, an
 * optional subscript part after the decimal symbol, and an icon chosen by kind and origin from
 * bitmaps that are loaded once and shared.
 */
using System;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using System.Drawing;
using TalviMex.Drawing;
using TalviMex.Manager;
using System.Drawing.Drawing2D;

namespace TalviMex.Control
{
    /// <summary>
    /// Sorting goes through IComparable and duplicate checks through IEquatable, and both are
    /// explicit interface implementations, so callers reach them only through those interfaces.
    /// </summary>
    internal class DynamicAssistanceItem : VariousItem, IEquatable<DynamicAssistanceItem>, IComparable
    {
        public string Name;

        public string FileName;

        public bool IsFunction;

        /// <summary>
        /// Set only in Init, from whether the raw text begins with an apostrophe; GetTextValue then
        /// hides that apostrophe.
        /// </summary>
        public bool IsUnit;

        public TermOrigin Origin;

        public string Description;

        /// <summary>
        /// Number of parameters; it is shown in parentheses while DrawChildCount is set and is the
        /// second sort key in CompareTo.
        /// </summary>
        public int ChildCount;

        /// <summary>
        /// Stays null unless the item was built by one of the term-based constructors.
        /// </summary>
        public Term[] Variables;

        public Term[] Answer;

        private Font normalFont;

        private Font italicFont;

        private Font subscriptFont;


        public DynamicAssistanceItem(string text, TermOrigin origin, string description, int childCount)
            : base(text, 16, 2)
        {
            Name = text;
            // Any nonzero count marks a function, e.g. 2 gives a two-parameter function; 0 gives a
            // variable, or a unit when the text starts with an apostrophe.
            IsFunction = childCount == 0 ? false : true;
            Origin = origin;
            Description = description;
            ChildCount = childCount;
            Variables = null;
            Answer = null;
            Init();
        }

        /// <summary>
        /// Builds a snippet entry: a non-empty FileName makes OnPaint show the snippet icon
        /// whatever the other flags hold.
        /// </summary>
        public DynamicAssistanceItem(string text, string description, string fileName)
            : base(text, 16, 2)
        {
            Name = text;
            FileName = fileName;
            IsFunction = false;
            Origin = TermOrigin.Undefined;
            Description = description;
            ChildCount = 0;
            Variables = null;
            Answer = null;
            Init();

        }

        public DynamicAssistanceItem(string text, TermOrigin origin, Term[] variables, Term[] answer)
            : base(text, 16, 2)
        {
            Name = text;
            // A null or empty variable array gives a non-function with ChildCount 0.
            IsFunction = variables != null && variables.Length > 0;
            Origin = origin;
            Description = string.Empty;
            ChildCount = variables == null ? 0 : variables.Length;
            Variables = variables;
            Answer = answer;
            Init();
        }

        public DynamicAssistanceItem(string text, TermOrigin origin, Term[] variables, Term[] answer, string description)
            : this(text, origin, variables, answer)
        {
            // Runs after the chained constructor has finished, including its Init, and replaces
            // the empty description that constructor set.
            Description = description;
        }

        /// <summary>
        /// Sorts by displayed name with the decimal symbol removed, so a subscripted name sorts as
        /// its joined characters. Ties go to fewer children first, then to the larger Origin value
        /// first, because the operands are reversed. An argument that is not an item compares as
        /// equal.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            if (obj is DynamicAssistanceItem)
            {
                int num = string.Compare((GetTextValue()).Replace(GlobalParams.DecimalSymbol.ToString(), string.Empty), ((DynamicAssistanceItem)obj).GetTextValue().Replace(GlobalParams.DecimalSymbol.ToString(), string.Empty));
                if (num == 0)
                {
                    int childCount = ChildCount - ((DynamicAssistanceItem)obj).ChildCount;
                    if (childCount == 0)
                    {
                        return (int)((DynamicAssistanceItem)obj).Origin - (int)Origin;
                    }
                    return childCount;
                }
                return num;
            }
            return 0;
        }

        bool IEquatable<DynamicAssistanceItem>.Equals(DynamicAssistanceItem other)
        {
            // Equality ignores Origin and Description, so the same name coming from two origins
            // counts as a duplicate; Text includes the count suffix while DrawChildCount is set.
            return (this.Text == other.Text && this.IsFunction == other.IsFunction && this.ChildCount == other.ChildCount && this.IsUnit == other.IsUnit && this.FileName == other.FileName);
        }

        /// <summary>
        /// Each icon property loads its resource on first use and keeps it in a static field, so
        /// all items share one bitmap per kind.
        /// </summary>
        private static Bitmap ItemIconFunctionBuiltIn
        {
            get
            {
                if (itemIconFunctionBuiltIn == null)
                {
                    itemIconFunctionBuiltIn = GlobalParams.GetImageFromResources(Assembly.GetExecutingAssembly(), "canvas.Resources.functionBuiltIn.png");
                }
                return itemIconFunctionBuiltIn;
            }
        }

        private static Bitmap ItemIconFunctionPlugin
        {
            get
            {
                if (itemIconFunctionPlugin == null)
                {
                    itemIconFunctionPlugin = GlobalParams.GetImageFromResources(Assembly.GetExecutingAssembly(), "canvas.Resources.functionPlugin.png");
                }
                return itemIconFunctionPlugin;
            }
        }

        private static Bitmap ItemIconFunctionUser
        {
            get
            {
                if (itemIconFunctionUser == null)
                {
                    itemIconFunctionUser = GlobalParams.GetImageFromResources(Assembly.GetExecutingAssembly(), "canvas.Resources.functionUser.png");
                }
                return itemIconFunctionUser;
            }
        }

        private static Bitmap ItemIconVariableBuiltIn
        {
            get
            {
                if (itemIconVariableBuiltIn == null)
                {
                    itemIconVariableBuiltIn = GlobalParams.GetImageFromResources(Assembly.GetExecutingAssembly(), "canvas.Resources.variableBuiltIn.png");
                }
                return itemIconVariableBuiltIn;
            }
        }

        private static Bitmap ItemIconVariablePlugin
        {
            get
            {
                if (itemIconVariablePlugin == null)
                {
                    itemIconVariablePlugin = GlobalParams.GetImageFromResources(Assembly.GetExecutingAssembly(), "canvas.Resources.variablePlugin.png");
                }
                return itemIconVariablePlugin;
            }
        }

        private static Bitmap ItemIconVariableUser
        {
            get
            {
                if (itemIconVariableUser == null)
                {
                    itemIconVariableUser = GlobalParams.GetImageFromResources(Assembly.GetExecutingAssembly(), "canvas.Resources.variableUser.png");
                }
                return itemIconVariableUser;
            }
        }

        private static Bitmap ItemIconUnitBuiltIn
        {
            get
            {
                if (itemIconUnitBuiltIn == null)
                {
                    itemIconUnitBuiltIn = GlobalParams.GetImageFromResources(Assembly.GetExecutingAssembly(), "canvas.Resources.unitBuiltIn.png");
                }
                return itemIconUnitBuiltIn;
            }
        }

        private static Bitmap ItemIconUnitUser
        {
            get
            {
                if (itemIconUnitUser == null)
                {
                    itemIconUnitUser = GlobalParams.GetImageFromResources(Assembly.GetExecutingAssembly(), "canvas.Resources.unitUser.png");
                }
                return itemIconUnitUser;
            }
        }

        private static Bitmap ItemIconSnippetBuiltIn
        {
            get
            {
                if (itemIconSnippetBuiltIn == null)
                {
                    itemIconSnippetBuiltIn = GlobalParams.GetImageFromResources(Assembly.GetExecutingAssembly(), "canvas.Resources.snippetBuiltIn.png");
                }
                return itemIconSnippetBuiltIn;
            }
        }

        private static Bitmap itemIconFunctionBuiltIn;

        private static Bitmap itemIconFunctionPlugin;

        private static Bitmap itemIconFunctionUser;

        private static Bitmap itemIconVariableBuiltIn;

        private static Bitmap itemIconVariablePlugin;

        private static Bitmap itemIconVariableUser;

        private static Bitmap itemIconUnitBuiltIn;

        private static Bitmap itemIconUnitUser;

        private static Bitmap itemIconSnippetBuiltIn;

        public override string Text
        {
            get
            {
                // Example: a name f with ChildCount 2 reads "f (2)" while DrawChildCount is true
                // and "f" otherwise.
                return GetTextValue() + (DrawChildCount ? " (" + ChildCount + ")" : string.Empty);
            }
        }

        public string GetTextValue()
        {
            if (IsUnit)
            {
                // Drops the leading apostrophe of a unit, e.g. 'm becomes m.
                return base.Text.Substring(1);
            }
            return base.Text;
        }

        private int preferedWidth;

        public int PreferedWidth
        {
            get
            {
                // Zero means not yet measured; the result is cached, so a later change to
                // DrawChildCount does not alter it.
                if (preferedWidth == 0)
                {
                    Graphics g = Graphics.FromImage(new Bitmap(1, 1));
                    // Measures with the Graphics of a throwaway 1x1 bitmap, choosing the italic
                    // font for units just as OnPaint does, and adds both margins.
                    preferedWidth = leftMargin + rightMargin + (int)g.MeasureString(Text, (IsUnit ? italicFont : normalFont)).Width;
                }
                return preferedWidth;
            }
        }

        // returns the entire (visually appearing) length of the item
        private int preferedWidthExtended;

        public int PreferedWidthExtended
        {
            get
            {
                if (preferedWidthExtended == 0)
                {
                    // DrawChildCount is switched on only for this measurement so the count suffix
                    // is included, then restored so painting is unaffected.
                    bool paintChildCount = DrawChildCount;
                    DrawChildCount = true;
                    Graphics g = Graphics.FromImage(new Bitmap(1, 1));

                    preferedWidthExtended = leftMargin + rightMargin + (int)g.MeasureString(Text, (IsUnit ? italicFont : normalFont)).Width;
                    DrawChildCount = paintChildCount;
                }
                return preferedWidthExtended;
            }
        }

        public bool DrawChildCount;

        private void Init()
        {
            // At this point IsUnit and DrawChildCount are still false, so Text returns the raw
            // base text with any apostrophe intact; that is what lets this check see the
            // apostrophe.
            IsUnit = Text.StartsWith("'");
            DrawChildCount = false;
            // All three fonts are built from the base mainFont, and the subscript font uses 80% of
            // its size.
            normalFont = new Font(mainFont.Name, mainFont.Size, FontStyle.Regular);
            italicFont = new Font(mainFont.Name, mainFont.Size, FontStyle.Italic);
            subscriptFont = new Font(mainFont.Name, (float)(mainFont.Size * 0.8), FontStyle.Regular);
        }

        public override void OnPaint(PaintEventArgs e)
        {
            // Replaces mainFont on every paint so that units are drawn in italics.
            this.mainFont = this.IsUnit ? this.italicFont : this.normalFont;
            var selectedColor = Selected ? SystemColors.Highlight : SystemColors.Window;
            var offColor = Selected ? SystemColors.InactiveCaption : SystemColors.Window;

            // Only selected items get a background: the highlight colour when focused, the
            // inactive caption colour otherwise.
            if (Selected)
                e.Graphics.FillRectangle(new SolidBrush(Focused ? selectedColor : offColor), e.ClipRectangle);

            // Splits at the first decimal symbol: the part before it is drawn normally and the
            // rest as a subscript, e.g. a name x, symbol, 1 draws x followed by a smaller, lowered
            // 1.
            string[] subscriptSplitter = Text.IndexOf(GlobalParams.DecimalSymbol) != -1 ?
                new string[] {
					Text.Substring(0, Text.IndexOf(GlobalParams.DecimalSymbol)),
					Text.Substring(Text.IndexOf(GlobalParams.DecimalSymbol)+1)
				}
                    :
                new string[] {
					Text
				};

            e.Graphics.DrawString(subscriptSplitter[0],
                this.mainFont, new SolidBrush(this.Selected ? SystemColors.HighlightText : SystemColors.ControlText),
                e.ClipRectangle.X + leftMargin, e.ClipRectangle.Y);

            if (subscriptSplitter.Length == 2) { // with subscript

                // Placed right after the measured main part, pulled 3 pixels to the left and moved
                // down by a scaled 4 pixels.
                e.Graphics.DrawString(subscriptSplitter[1],
                    this.subscriptFont, new SolidBrush(this.Selected ? SystemColors.HighlightText : SystemColors.ControlText),
                    e.ClipRectangle.X + leftMargin + (int)e.Graphics.MeasureString(subscriptSplitter[0], this.mainFont).Width - 3,
                    e.ClipRectangle.Y + GlobalParams.ScreenFactorAccept(4)
                    );

            }

            Bitmap img = null;
            // Checks run in this order: snippet, then function, then unit, then variable. An
            // origin with no matching case, such as Undefined or a plugin unit, leaves img null,
            // and then no icon is drawn.
            if (this.FileName != null && this.FileName != string.Empty)
            {
                img = ItemIconSnippetBuiltIn;
            }
            else if (this.IsFunction)
            {
                switch (this.Origin)
                {
                    case TermOrigin.BuiltIn:
                        img = ItemIconFunctionBuiltIn;
                        break;
                    case TermOrigin.Plugin:
                        img = ItemIconFunctionPlugin;
                        break;
                    case TermOrigin.Local:
                        img = ItemIconFunctionUser;
                        break;
                }
            }
            else if (this.IsUnit)
            {
                switch (this.Origin)
                {
                    case TermOrigin.BuiltIn:
                        img = ItemIconUnitBuiltIn;
                        break;
                    case TermOrigin.Local:
                        img = ItemIconUnitUser;
                        break;
                }
            }
            else
            {
                switch (this.Origin)
                {
                    case TermOrigin.BuiltIn:
                        img = ItemIconVariableBuiltIn;
                        break;
                    case TermOrigin.Plugin:
                        img = ItemIconVariablePlugin;
                        break;
                    case TermOrigin.Local:
                        img = ItemIconVariableUser;
                        break;
                }
            }

            // Scales the 16x16 source area of the icon into a 12x12 box inset by 3, with every
            // size passed through ScreenFactorAccept.
            if (img != null)
                e.Graphics.DrawImage(img,
                    new Rectangle(e.ClipRectangle.X + GlobalParams.ScreenFactorAccept(3), e.ClipRectangle.Y + GlobalParams.ScreenFactorAccept(3), GlobalParams.ScreenFactorAccept(12), GlobalParams.ScreenFactorAccept(12)),
                    new Rectangle(0, 0, GlobalParams.ScreenFactorAccept(16), GlobalParams.ScreenFactorAccept(16)),
                    GraphicsUnit.Pixel);
        }
    }
}
