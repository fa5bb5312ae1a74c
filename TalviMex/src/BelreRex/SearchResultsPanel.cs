/*
 * Converts between an infix expression string and a postfix array of EquImage tokens, in both
 * directions. String2ArrayOfEquImage.Convert splits the string into tokens and runs an
 * operator-precedence stack: Prioriter ranks each token, Sort pops one entry at a time into the
 * output, and a second stack counts function arguments. ArrayOfEquImage2String.Convert walks a
 * postfix array with a stack of partial strings that Splitter merges for each operator, bracket or
 * function, adding parentheses or braces according to flags on each partial result. Working stacks
 * live in fields that each Convert call resets, so one instance cannot serve two conversions at
 * once.
 */
using System;
using System.Collections;

namespace BelreRex
{
  public class String2ArrayOfEquImage
  {
    /// <summary>
    /// Output stack of EquImage copies in postfix order; it is reversed into an array at the end of
    /// Convert.
    /// </summary>
    private Stack image;
    /// <summary>
    /// One argument count per open function call: it starts at 1, rises with each separator token,
    /// and Sort consumes it when the function's bracket closes.
    /// </summary>
    private Stack stk;
    private string[] equation;
    /// <summary>
    /// Pending operators, brackets and functions, with stackNum entries in use; it is sized to the
    /// token count because each token adds at most one entry.
    /// </summary>
    private EquImage[] stack;
    private int stackNum;
    /// <summary>
    /// Prioriter rank of the top pending entry, or 0 when none; it is refreshed after every push
    /// and pop.
    /// </summary>
    private int prior;
    private bool uno;

    public String2ArrayOfEquImage()
    {
    }

    /// <summary>
    /// Pops the top pending entry. A bracket popped from directly above a function hands that
    /// function the argument count from stk as its rev. "{" brackets are dropped, while "(" is
    /// copied to image, so explicit parentheses survive in postfix form.
    /// </summary>
    private void Sort()
    {
      --this.stackNum;
      if (this.stackNum > 0 && this.stack[this.stackNum - 1].Type == EquType.Function && this.stack[this.stackNum].Type == EquType.Bracket)
        this.stack[this.stackNum - 1].rev = (int) this.stk.Pop();
      if (this.stack[this.stackNum].Text != "{")
        this.image.Push((object) new EquImage(this.stack[this.stackNum]));
      this.prior = this.stackNum > 0 ? String2ArrayOfEquImage.Prioriter(this.stack[this.stackNum - 1].Text) : 0;
    }

    /// <summary>
    /// Rank 0 is for brackets and ";", ranks 1 to 11 are operators, and anything else gets 12,
    /// which Convert treats as an operand or a function name.
    /// </summary>
    public static int Prioriter(string value)
    {
      switch (value)
      {
        case "(":
        case "{":
        case ")":
        case "}":
        case ";":
          return 0;
        case "=":
        case "—":
          return 1;
        case "≡":
        case "≠":
        case "←":
        case ":":
          return 5;
        case "|":
        case "¤":
        case "&":
        case "<":
        case ">":
        case "≤":
        case "≥":
          return 6;
        case "%":
        case "±":
        case "$":
        case "+":
        case "-":
          return 7;
        case "*":
        case "†":
          return 8;
        case "/":
          return 9;
        case "^":
          return 10;
        case "~":
        case "!":
          return 11;
        default:
          return 12;
      }
    }

    public EquImage[] Convert(string value)
    {
      // An empty input becomes the single operand token "#".
      if (value == "")
        value = "#";
      this.prior = 0;
      this.stackNum = 0;
      string str = torronex.LangSelection.fun.ToString();
      // Pads every operator, bracket and the separator with spaces, deletes "@", collapses space
      // runs and trims, so a split on single spaces yields tokens; "a+b*c" becomes "a + b * c".
      string s1 = value.Replace("~", " ~ ").Replace("<", " < ").Replace(">", " > ").Replace("≤", " ≤ ").Replace("≥", " ≥ ").Replace("&", " & ").Replace("|", " | ").Replace("¤", " ¤ ").Replace("≠", " ≠ ").Replace("←", " ← ").Replace("≡", " ≡ ").Replace("=", " = ").Replace("—", " — ").Replace(":", " : ").Replace("+", " + ").Replace("$", " $ ").Replace("%", " % ").Replace("±", " ± ").Replace("-", " - ").Replace("*", " * ").Replace("†", " † ").Replace("/", " / ").Replace("(", " ( ").Replace("{", " { ").Replace(")", " ) ").Replace("}", " } ").Replace("!", " ! ").Replace("^", " ^ ").Replace(str, " " + str + " ").Replace("@", "").Replace("   ", " ").Replace("  ", " ").TrimStart(new char[1]
      {
        ' '
      }).TrimEnd(new char[1]{ ' ' });
      char[] chArray = new char[1]{ ' ' };
      this.equation = s1.Split(chArray);
      this.stack = new EquImage[this.equation.Length];
      this.image = new Stack();
      this.stk = new Stack();
      int num1 = 0;
      int num2 = 0;
      // Trace for "a+b*c": a goes to image; + is pushed (prior 7); b goes to image; * is pushed
      // because 7 < 8; c goes to image; the final flush pops * then +, giving a b c * +.
      for (int index = 0; index < this.equation.Length; ++index)
      {
        int num3;
        switch (num3 = String2ArrayOfEquImage.Prioriter(this.equation[index]))
        {
          case 0:
            // An open bracket has rank 0, so operators inside it never pop past it.
            if (this.equation[index] == "(" || this.equation[index] == "{")
            {
              EquImage[] stack = this.stack;
              int stackNum;
              this.stackNum = (stackNum = this.stackNum) + 1;
              stack[stackNum] = new EquImage(this.equation[index], EquType.Bracket, 1);
              this.prior = String2ArrayOfEquImage.Prioriter(this.stack[this.stackNum - 1].Text);
              break;
            }
            if (this.equation[index] != ")" && this.equation[index] != "}")
            {
              // A rank-0 token that is neither a bracket nor the separator is skipped.
              if (!(this.equation[index] == str))
                break;
              // The separator adds one to the innermost function's argument count and flushes the
              // current argument's operators down to an entry of rank 1 or less.
              this.stk.Push((object) ((int) this.stk.Pop() + 1));
              for (; this.prior > 1; this.Sort())
                ;
              break;
            }
            // A closing bracket flushes down to rank 1 or less, then one more Sort pops the entry
            // left on top, expected to be the opening bracket.
            while (this.prior > 1)
              this.Sort();
            this.Sort();
            break;
          case 12:
            // A name followed by an open bracket is a function; its bracket is rewritten to "{" so
            // Sort drops it and stores the argument count.
            if (index + 1 < this.equation.Length && (this.equation[index + 1] == "(" || this.equation[index + 1] == "{"))
            {
              this.equation[index + 1] = "{";
              this.stk.Push((object) 1);
              while (this.prior >= num3)
                this.Sort();
              EquImage[] stack = this.stack;
              int stackNum;
              this.stackNum = (stackNum = this.stackNum) + 1;
              stack[stackNum] = new EquImage(this.equation[index], EquType.Function, 1);
              this.prior = String2ArrayOfEquImage.Prioriter(this.stack[this.stackNum - 1].Text);
              break;
            }
            Stack image = this.image;
            EquImage equImage = new EquImage(this.equation[index], EquType.Operand, 0);
            image.Push((object) equImage);
            break;
          default:
            // Unary when the token is first, follows a rank-0 token other than a closing bracket,
            // or follows another operator except "!".
            this.uno = index == 0 || num2 == 0 && this.equation[index - 1] != "}" && this.equation[index - 1] != ")" || num2 > 0 && num2 < 12 && this.equation[index - 1] != "!";
            if (!this.uno)
            {
              // Binary operators pop entries of equal or higher rank, so same-rank operators group
              // left to right, "^" included.
              while (this.prior >= num3)
                this.Sort();
            }
            EquImage[] stack1 = this.stack;
            int stackNum1;
            this.stackNum = (stackNum1 = this.stackNum) + 1;
            // rev holds the operand count: 2 for binary, 1 for unary and for "!", which follows
            // its operand.
            stack1[stackNum1] = new EquImage(this.equation[index], EquType.Operator, !this.uno && !(this.equation[index] == "!") ? 2 : 1);
            this.prior = String2ArrayOfEquImage.Prioriter(this.stack[this.stackNum - 1].Text);
            break;
        }
        num2 = num3;
      }
      while (this.stackNum > 0)
        this.Sort();
      EquImage[] equImageArray = new EquImage[this.image.Count];
      // Popping into the array from the end restores push order.
      for (int index = equImageArray.Length - 1; index >= 0; --index)
        equImageArray[index] = (EquImage) this.image.Pop();
      return equImageArray;
    }
  }

  public class ArrayOfEquImage2String
  {
    /// <summary>
    /// Stack of partial infix strings, with finishNum entries in use.
    /// </summary>
    private ArrayOfEquImage2String.FinImage[] finish;
    private int finishNum;

    public ArrayOfEquImage2String()
    {
    }

    /// <summary>
    /// Wraps composite results (inc &gt; 0) in braces; plain operands and results whose inc was
    /// reset stay bare.
    /// </summary>
    private string InvisBrackets(ArrayOfEquImage2String.FinImage value)
    {
      return value.inc > 0 ? "{" + value.equ + "}" : value.equ;
    }

    /// <summary>
    /// Adds parentheses only when scob marks a loosely binding result.
    /// </summary>
    private string VisBrackets(ArrayOfEquImage2String.FinImage value)
    {
      return value.scob ? "(" + value.equ + ")" : value.equ;
    }

    /// <summary>
    /// Merges the top entries for one postfix token in place; Convert then shrinks finishNum by rev
    /// - 1.
    /// </summary>
    private void Splitter(EquImage value)
    {
      if (value.Type == EquType.Operator)
      {
        if (value.rev == 2)
        {
          if (value.Text == "*" || value.Text == "†" || value.Text == "&" || value.Text == "|" || value.Text == "¤")
          {
            // Loose operands are parenthesized and the result is tight: "a" and "b+c" give
            // "a*(b+c)".
            this.finish[this.finishNum - 2] = new ArrayOfEquImage2String.FinImage(this.VisBrackets(this.finish[this.finishNum - 2]) + value.Text + this.VisBrackets(this.finish[this.finishNum - 1]), false);
            return;
          }
          if (value.Text == "/")
          {
            // Composite sides get braces, so a b c * / gives "a/{b*c}".
            this.finish[this.finishNum - 2] = new ArrayOfEquImage2String.FinImage(this.InvisBrackets(this.finish[this.finishNum - 2]) + value.Text + this.InvisBrackets(this.finish[this.finishNum - 1]), false);
            return;
          }
          if (value.Text == "^")
          {
            // The base takes parentheses when loose, the exponent braces when composite.
            this.finish[this.finishNum - 2] = new ArrayOfEquImage2String.FinImage(this.VisBrackets(this.finish[this.finishNum - 2]) + value.Text + this.InvisBrackets(this.finish[this.finishNum - 1]), false);
            return;
          }
          if (value.Text == "-" || value.Text == "±" || value.Text == "%")
          {
            // The left side stays bare and the right side is parenthesized when loose, so a b c +
            // - gives "a-(b+c)"; the result is loose.
            this.finish[this.finishNum - 2] = new ArrayOfEquImage2String.FinImage(this.finish[this.finishNum - 2].equ + value.Text + this.VisBrackets(this.finish[this.finishNum - 1]), true);
            return;
          }
          // Remaining binary operators concatenate without brackets and yield a loose result.
          this.finish[this.finishNum - 2] = new ArrayOfEquImage2String.FinImage(this.finish[this.finishNum - 2].equ + value.Text + this.finish[this.finishNum - 1].equ, true);
          return;
        }
        if (value.rev == 1)
        {
          if (value.Text == "!")
          {
            this.finish[this.finishNum - 1] = new ArrayOfEquImage2String.FinImage(this.VisBrackets(this.finish[this.finishNum - 1]) + value.Text, true);
            return;
          }
          this.finish[this.finishNum - 1] = new ArrayOfEquImage2String.FinImage(value.Text + this.VisBrackets(this.finish[this.finishNum - 1]), true);
        }
      }
      else if (value.Type == EquType.Bracket)
      {
        // The bracket rev is 1, so the reset hits the same top entry and a later "/" or "^" adds
        // no braces around the parentheses.
        this.finish[this.finishNum - 1] = new ArrayOfEquImage2String.FinImage("(" + this.finish[this.finishNum - 1].equ + ")", false);
        this.finish[this.finishNum - value.rev].inc = 0;
      }
      else
      {
        if (value.Type != EquType.Function)
          return;
        // Joins the rev topmost entries with the separator, in push order, into name(...) stored
        // in the lowest of those slots.
        string str = value.Text + "(" + this.finish[this.finishNum - value.rev].equ;
        for (int index = 1; index < value.rev; ++index)
          str = str + torronex.LangSelection.fun.ToString() + this.finish[this.finishNum - value.rev + index].equ;
        this.finish[this.finishNum - value.rev] = new ArrayOfEquImage2String.FinImage(str + ")", false);
        this.finish[this.finishNum - value.rev].inc = 0;
      }
    }

    public string Convert(EquImage[] value)
    {
      this.finishNum = 0;
      this.finish = new ArrayOfEquImage2String.FinImage[value.Length];
      for (int index = 0; index < value.Length; ++index)
      {
        if (value[index].Type == EquType.Operand)
        {
          ArrayOfEquImage2String.FinImage[] finish = this.finish;
          int finishNum;
          this.finishNum = (finishNum = this.finishNum) + 1;
          // Uses the number's string form when Text is null and num is set.
          finish[finishNum] = new ArrayOfEquImage2String.FinImage(value[index].Text == null && value[index].num != (TNumber) null ? value[index].num.ToString() : value[index].Text, value[index].Type, value[index].rev, false);
        }
        else
        {
          this.Splitter(value[index]);
          // Binary tokens shrink the stack by one, unary and bracket tokens keep it, and a
          // function with n arguments shrinks it by n - 1.
          this.finishNum -= value[index].rev - 1;
        }
      }
      // After a well-formed postfix array, the whole expression sits in slot 0.
      return this.finish[0].equ;
    }

    /// <summary>
    /// Partial result: scob marks text that needs parentheses under a tighter operator, and inc
    /// &gt; 0 marks a composite result.
    /// </summary>
    private class FinImage
    {
      public EquType type;
      public int rev;
      public int inc;
      public bool scob;
      public string equ;

      public FinImage(string equ, EquType type, int rev, bool scob)
      {
        this.equ = equ;
        this.type = type;
        this.rev = rev;
        this.scob = scob;
        this.inc = 0;
      }

      public FinImage(string equ, bool scob)
      {
        this.equ = equ;
        this.scob = scob;
        // inc starts at 0, so every composite result built here gets inc 1.
        ++this.inc;
      }
    }
  }
}
