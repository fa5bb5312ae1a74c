using System;
using System.Collections;
using System.Collections.Generic;

using TalviMex.Manager;

//====================================================================================
// Refers to Window&Mac version 0.95.4.4551
//====================================================================================

namespace TalviMex.Manager
{
  /// <summary>
  /// Single term being able to be processed by the associated parser.
  /// </summary>
  public class TermInfo : Term
  {
    //==================================================================
    // Constructors
    //==================================================================

    public TermInfo(string name, TermType type, string description, FunctionSections section, bool visible, params ArgumentInfo[] args)
      : base(name, type, args.Length == 0 ? -1 : args.Length)
    {
      // save custom name data
      this.Names = new Hashtable();
      // Guid.Empty always keys the primary name; NameGuid falls back to it when a requested name
      // is missing.
      this.nameGuid = Guid.Empty;
      // Hashtable.Add throws ArgumentException on a duplicate key, so no later pair may reuse
      // Guid.Empty.
      this.Names.Add(this.nameGuid, name);
      // save other data
      this.description = description;
      this.section = section;
      this.visible = visible;

      // With no arguments the base ChildCount is -1, which Exists treats as matching a function
      // with any argument count.
      this.arguments = args;
    }

    //==================================================================
    // Properties
    //==================================================================

    /// <summary>
    /// A description in form of HTML to this.
    /// </summary>
    public string Description { get { return description; } } private string description;

    /// <summary>
    /// Gets the visibility of this Info, if illegal, it is implemented as hidden by default.
    /// </summary>
    public bool Visible { get { return visible; } } private bool visible;

    /// <summary>
    /// The lengthy description of the section where the function will be placed at.
    /// </summary>
    public FunctionSections Section { get { return section; } } private FunctionSections section;

    /// <summary>
    /// Gets/sets the naming type of this term info. This also updates the text.
    /// </summary>
    public Guid NameGuid {
      get { return nameGuid; }
      set {
        // The Hashtable indexer returns null for an unknown guid. An unknown guid, or an empty
        // name, reverts to the primary name; if the primary name is already selected, nothing
        // changes.
        string text = (string)Names[value];
        if (!string.IsNullOrEmpty(text)) {
          Text = text; nameGuid = value;
        }
        else if (nameGuid != Guid.Empty) {
          Text = (string)Names[Guid.Empty]; nameGuid = Guid.Empty;
        }
      }
    }

    //==================================================================
    // Methods
    //==================================================================

    private ArgumentInfo[] GetArguments() { return arguments; }

    /// <summary>
    /// Adds another name for this term info with said GUID.
    /// </summary>
    public void AddNameGuidPair(string name, Guid guid) {
      // Throws ArgumentException if the guid is already present, including Guid.Empty.
      Names.Add(guid, name);
    }

    /// <summary>
    /// Changes the naming type of a specified term if possible.
    /// </summary>
    /// <returns>True if the update was successfull.</returns>
    public static bool ChangeTermNamingType(Term term, Guid fromType, Guid toType) {
      TermInfo info;
      // The term is looked up under its current naming type; a matching built-in or plugin info is
      // a shared instance.
      if (fromType != toType && IsPreserved(term, fromType, out info)) {
        info.NameGuid = toType; term.Text = info.Text;
        // The shared info is switched back to the global naming type so that other readers of its
        // Text see the usual name.
        if (toType != GlobalParams.NamingType) { info.NameGuid = GlobalParams.NamingType; }
        return true;
      }
      return false;
    }

    /// <summary>
    /// Checks if the specified function is part of a generic array of function info.
    /// </summary>
    public static bool Exists(TermInfo[] infos, Term term, Guid functionType, out TermInfo result) {
      Guid gid;
      foreach (TermInfo fi in infos) {
        // A stored ChildCount of -1 matches a function term of any arity; otherwise the counts
        // must be equal.
        if (fi.Type == term.Type && ((fi.ChildCount == -1 && term.Type == TermType.Function) || (fi.ChildCount == term.ChildCount))) {
          string text;
          if (functionType != GlobalParams.NamingType) {
            // The shared info is switched briefly to read its name under the requested type, then
            // restored. A missing alternative name makes this compare against the primary name.
            gid = fi.NameGuid; fi.NameGuid = functionType; text = fi.Text; fi.NameGuid = gid;
          }
          else { text = fi.Text; }
          if (text == term.Text) { result = fi; return true; }
        }
      }
      result = null; return false;
    }

    /// <summary>
    /// Returns if the namespace library has the term included.
    /// </summary>
    public static bool IsPreserved(Term term, Guid functionType, out TermInfo result) {

      // Terms starting with a digit, the decimal symbol or '-' are numbers and are never looked
      // up. Empty Text throws IndexOutOfRangeException here.
      if (char.IsDigit(term.Text[0]) || term.Text[0] == GlobalParams.DecimalSymbol || term.Text[0] == '-')
      { result = null; return false; }

      // Only functions and operands are looked up; any other type returns false without consulting
      // plugins.
      if (term.Type == TermType.Function) {
        if (Exists(GlobalParams.BuiltInFunctions, term, functionType, out result)) return true;
      }
      else if (term.Type == TermType.Operand) {
        foreach (KeyValuePair<string, UnitDefinition> element in GlobalParams.BuiltInUnitsLinear) {
          if (element.Value.Text == term.Text) {
            // Each unit or variable match builds a fresh info with no arguments and only the
            // primary name.
            result = new TermInfo(term.Text, term.Type, element.Value.Description, FunctionSections.Unknown, true); return true;
          }
        }
        foreach (KeyValuePair<string, UnitDefinition> element in GlobalParams.BuiltInUnitsNonLinear) {
          if (element.Value.Text == term.Text) {
            result = new TermInfo(term.Text, term.Type, element.Value.Description, FunctionSections.Unknown, true); return true;
          }
        }
        // Column 0 holds the variable name and column 1 its description.
        for (int i = 0; i < GlobalParams.BuiltInVariables.GetLength(0); ++i) {
          if ((string)GlobalParams.BuiltInVariables[i, 0] == term.Text) {
            result = new TermInfo(term.Text, term.Type, (string)GlobalParams.BuiltInVariables[i, 1], FunctionSections.Unknown, true); return true;
          }
        }
      }
      else { result = null; return false; }

      // Reached only without a built-in match. Plugins are checked in list order, and the first
      // enabled match wins.
      foreach (PluginInfo plugin in GlobalParams.Plugins) {
        if (plugin.Enabled && plugin.Plugin is IPluginHandleEvaluation) {
          IPluginHandleEvaluation eval = (IPluginHandleEvaluation)plugin.Plugin;
          if (Exists(eval.TermsHandled, term, functionType, out result)) return true;
        }
      }
      result = null; return false;
    }

    #region Overriden Methods

    public override string ToString() {
      string res = this.Text;
      // Stays empty for non-functions, so a placeholder such as "{0}" in their description makes
      // Format throw.
      string[] args = new string[0];
      if (this.Type == TermType.Function) {
        res += "(";
        // A ChildCount of -1, meaning no declared arguments, is shown as "(...)".
        if (ChildCount <= 0) { res += "..."; }
        else {
          args = new string[ChildCount];
          for (int i = 0; i < this.arguments.Length; ++i) {
            // Builds numbered placeholders that are filled with the arguments below. For two
            // arguments and separator ';', the result is "f({0} ; {1} )".
            res += "{" + i + "} " + GlobalParams.ArgumentsSeparator + " ";
            // Arguments are numbered only when there are two or more.
            args[i] = "<i>" + (this.arguments.Length > 1 ?  ((i + 1) + ". ") : string.Empty) + this.arguments[i] + "</i>";
          }
          // Removes the last separator character and its trailing space.
          res = res.Remove(res.Length - 2, 2);
        }
        res += ")";
      }
      // Description is HTML, so the arrow and spacing are written as entities.
      res += "&nbsp;&nbsp;&larr;&nbsp;&nbsp;" + this.Description;
      // On failure the unformatted text is returned, including its raw placeholders.
      try { res = string.Format(res, args); }
      catch {; } // may not succeed due to inadequate user description
      return res;
    }

    #endregion

    //==================================================================
    // Private Stuff
    //==================================================================

    private Hashtable Names;
    private Guid nameGuid;
    private ArgumentInfo[] arguments;
  }
}
