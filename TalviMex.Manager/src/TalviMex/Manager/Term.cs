using System;

//====================================================================================
// Refers to Window&Mac version 0.95.4.4551
//====================================================================================

namespace TalviMex.Manager
{
  /// <summary>
  /// Single term able to be recognized by the associated parser.
  /// </summary>
  public class Term : IEquatable<Term>
  {
    //==================================================================
    // Constructors
    //==================================================================

    public Term(string text, TermType type, int childCount) { Text = text; Type = type; ChildCount = childCount; }
    /// <summary>
    /// Copies only Text, Type and ChildCount, so copying a TermInfo yields a plain Term without
    /// names, description or arguments.
    /// </summary>
    public Term(Term value) { Text = value.Text; Type = value.Type; ChildCount = value.ChildCount; }

    //==================================================================
    // Properties
    //==================================================================

    public static readonly Term Empty = new Term(string.Empty, TermType.Unknown, 0);

    /// <summary>
    /// Name that this object has, e.g. '+'.
    /// </summary>
    public string Text { get { return text; } set { text = value; } }
    private string text;

    /// <summary>
    /// Type of this object.
    /// </summary>
    public TermType Type { get { return type; } set { type = value; } }
    private TermType type;

    /// <summary>
    /// The strict amount of arguments which are the arguments of a TermType.Function
    /// or a TermType.Operator; whereby a function without arguments can be queried
    /// by the null value.
    /// </summary>
    public int ChildCount { get { return childCount; } set { childCount = value; } }
    private int childCount;

    //==================================================================
    // Methods
    //==================================================================

    #region Overloaded Methods

    public static bool operator ==(Term c1, Term c2) {
      // Two nulls are equal, and null never equals an instance. The casts to object keep this
      // check from recursing into this operator.
      if (((object)c1 == null) || ((object)c2 == null)) return (((object)c1 == null) && ((object)c2 == null));
      // Value equality on all three fields, so a Term and a TermInfo with the same values compare
      // equal here.
      return (c1.Text == c2.Text && c1.Type == c2.Type && c1.ChildCount == c2.ChildCount);
    }

    public static bool operator !=(Term c1, Term c2) {
      return (!(c1 == c2));
    }

    #endregion
    #region Overriden Methods

    public override bool Equals(object obj) {
      // The exact-type check means Equals, unlike ==, never matches a Term against a TermInfo.
      if (obj == null || this.GetType() != obj.GetType()) return false;
      return (this == (Term)obj);
    }

    bool IEquatable<Term>.Equals(Term other) {
      return (this == other);
    }

    public override int GetHashCode() {
      unchecked {
        int hash = (text == null) ? 0 : text.GetHashCode();
        hash = hash * 31 + type.GetHashCode();
        return hash * 31 + childCount;
      }
    }

    public override string ToString() {
      string res1 = this.Text;
      // Functions and operators show their argument count, for example "sin(1)".
      if (this.Type == TermType.Function || this.Type == TermType.Operator) {
        res1 += "(" + this.ChildCount + ")";
      }
      return res1;
    }

    #endregion
  }
}
