/*
 * Turns one keyboard or menu entry string into an edit of a math region's term array, which is
 * kept in postfix order: each operator or function term comes after the terms of its arguments,
 * and ChildCount records how many arguments it takes. NewEntry reads and rewrites three pieces of
 * shared state: terms, the caret pair select (term index, then character index) and the range
 * select_1 (first and last term index, -1 when empty). Commands such as arrows, Tab, deletion and
 * evaluation are handled first and return. Any other entry becomes a Term that is spliced in by
 * rebuilding the array, and UpdateMem is called before mem is read again.
 */
using System;
using System.Windows.Forms;
using TalviMex.Manager;
using TalviMex.UI;
using TalviMex.NObjects;

namespace TalviMex.Control
{
	public partial class MathRegion: RegionEvaluable, IRegionWithEditableText, IRegionWithInputData, IRegionWithTooltip
	{
		/// <summary>
		/// select[1] is a character index. For an operand, text is inserted at select[1] + 1, so -1
		/// puts the caret before the first character and Text.Length - 1 puts it after the last.
		/// Functions also use Text.Length as a position, and operators and brackets use 0. When the
		/// caret lands on a term, the code repeats one rule: an operand gets Text.Length - 1, a
		/// function gets Text.Length and anything else gets 0. Some entries call NewEntry again,
		/// and each nested call applies its own entry shift and finally block.
		/// </summary>
		private void NewEntry(String SetEntry)
		{
			// A term index of -1 means nothing is under the caret, so the entry is dropped before
			// the try block, whose finally indexes terms with select[0].
			if(select[0] == -1) return;
			
			try 
			{
				
				// Where IsNullTerm is false at the caret, entries containing either fixed marker
				// text are dropped. The first marker is also the referer value that the
				// autocomplete branch below sets.
				if(!IsNullTerm(terms[select[0]].Text, select[1]))
				{
					if(SetEntry.IndexOf("Развернутый пÑоÑмоÑÑ") != -1 || SetEntry.IndexOf("Abbreviate minus") != -1)
					{
						return;
					}
				}
				
				// For a term whose text passes IsOperator or IsNotOperator and is longer than one
				// character, the caret moves one place right for the whole call. The finally block
				// moves it back unless it ended at -1, so every branch below works with the
				// shifted value.
				if(IsOperator(terms[select[0]].Text) || IsNotOperator(terms[select[0]].Text))
				{
					if(terms[select[0]].Text.Length > 1)
					{
						select[1] += 1;
					}
				}

				// Stops on a term index out of range or an empty entry. Where IsNullTerm is false
				// at the caret, it also stops on the adfafasdf, SpaceBar and point entries.
				if(select[0] < 0 || select[0] >= terms.Length || SetEntry == String.Empty
				  || IsNullTerm(terms[select[0]].Text, select[1]) == false
				  && (SetEntry == menu.MenuNewEntry_adfafasdf || SetEntry == menu.MenuNewEntry_SpaceBar
				    || SetEntry == menu.MenuNewEntry_point)) return;

				// The Demarcation entry is accepted only while the current term's text equals
				// Functions.Pr; anywhere else it is ignored.
				if(SetEntry == menu.MenuNewEntry_Demarcation 
				  && terms[select[0]].Text != Functions.Pr)
				{
					return;
				}

				// Operand with text Functions.Pr and no children. Each new argument slot, matrix
				// element or replaced selection below is a copy made with new Term(newTerm).
				Term newTerm = new Term(Functions.Pr, TermType.Operand, 0);

				// None of the four evaluation commands changes terms, and all of them return here.
				// The two autocomplete spellings only set referer and clear Focused, while
				// Precalculating and evalf also choose an OptimizationType and request evaluation.
				if(SetEntry == menu.MenuNewEntry_Autocomplete || SetEntry == menu.MenuNewEntry_autocomplete
				  || SetEntry == menu.MenuNewEntry_Precalculating || SetEntry == menu.MenuNewEntry_evalf)
				{
					// When rename is set, RenameExpressions runs first, as it also does before the
					// bracket, operator, backslash and function entries below.
					if(rename) RenameExpressions();
					
					if(SetEntry == menu.MenuNewEntry_Autocomplete || SetEntry == menu.MenuNewEntry_autocomplete)
					{
						referer = "Развернутый пÑоÑмоÑÑ";
						Focused = false;
					}
					else
					{
						if(SetEntry == menu.MenuNewEntry_Precalculating)
						{
							referer = "Сократить вÑÑажение";
							Optimization = OptimizationType.Reduced;
						}
						else if(SetEntry == menu.MenuNewEntry_evalf)
						{
							referer = "ЧиÑлÐ¾Ð²Ð¾Ðµ вÑÑажение";
							Optimization = OptimizationType.Numeric;
						}
						// If CheckEvaluability fails, the old result is cleared and an empty
						// history entry is recorded. Evaluation is requested either way, and then
						// the history records referer.
						if(!CheckEvaluability())
						{
							ResetResult();
							HistoryManager(String.Empty);
						}
						RequestForEvaluation();
						HistoryManager(referer);
					}
					return;
				}

			
				// At a position where IsNullTerm is false, these three entries are rewritten as a
				// function name followed by Lex.PL. That ends this chain, and the rewritten text
				// is then classified by the insertion branches below like any typed entry ending
				// in Lex.PL.
				if(!IsNullTerm(terms[select[0]].Text, select[1]) && SetEntry == menu.MenuNewEntry_left_parenthesis)
				{
					SetEntry = Functions.Sqrt + Lex.PL;
				}
				
				else if(!IsNullTerm(terms[select[0]].Text, select[1]) && SetEntry == menu.MenuNewEntry_eG)
				{
					SetEntry = Functions.El + Lex.PL;
				}
				
				else if(!IsNullTerm(terms[select[0]].Text, select[1]) && SetEntry == menu.MenuNewEntry_Heance)
				{
					SetEntry = Functions.Line + Lex.PL;
				}
				
				else if(	SetEntry == menu.MenuNewEntry_shift_UpArrow
				       	||	SetEntry == menu.MenuNewEntry_shift_DownArrow
				       	||	SetEntry == menu.MenuNewEntry_shift_RightArrow
				       	||	SetEntry == menu.MenuNewEntry_shift_LeftArrow)
				{
					// For a unit or absolute term (as mem reports it) with a name longer than one
					// character, a caret at 0 is moved to -1 before the move.
					if(mem[select[0]].IsUnit || mem[select[0]].IsAbsolute)
					{
						if(terms[select[0]].Text.Length > 1 && select[1] == 0) select[1] -= 1;
					}
					
					// Shift+Right anchors a new selection on the current term if none exists;
					// position_selection then adjusts it, and the caret moves as it does for the
					// other keys.
					if(SetEntry == menu.MenuNewEntry_shift_RightArrow)
					{
						if(select_1[0] == -1 || select_1[1] == -1)
						{
							select_1[0] = select[0];
							select_1[1] = select[0];
							
							position_selection();
						}
					}
					else
					{
						// Shift+Up, Down and Left collapse an existing selection instead of
						// moving. The caret goes to the selection's first term if that lies
						// further right, the character index becomes -1, and the range is cleared.
						if(select_1[0] != -1)
						{
							if(select[0] < select_1[0])
							{
								select[0] = select_1[0];
							}

							select[1] = -1;
							select_1[0] = select_1[1] = -1;
							return;
						}
					}

					// The caret is inside an operand, or inside a term where KindOfTerm holds and
					// the caret is not at Text.Length. In that case Down jumps to -1 and the other
					// keys step one character left.
					if(select[1] > -1)
					{
						if(terms[select[0]].Type == TermType.Operand
						   || KindOfTerm(select[0]) && select[1] != terms[select[0]].Text.Length)
						{
							if(SetEntry == menu.MenuNewEntry_shift_DownArrow)
							{
								select[1] = -1;
							}
							else
							{
								select[1] -= 1;
							}
						}
						else
						{
							// Otherwise the search starts at the last entry of mem[select[0]].pm
							// and walks down. It skips any term that lies within two places before
							// a Mat, Sys or Line parent, because the insertion code puts those
							// functions' two size terms right before them.
							for (int i = mem[select[0]].pm[mem[select[0]].pm.Length-1]; i >= 0; i--)
							{
								int j = IP(i);
								if(j - i > 2 || (terms[j].Text != Functions.Mat
							                 && terms[j].Text != Functions.Sys
							                 && terms[j].Text != Functions.Line))
								{
									select[0] = i;
									if(terms[select[0]].Type == TermType.Operand)
									{
										select[1] = terms[select[0]].Text.Length - 1;
										break;
									}
									if(terms[select[0]].Type == TermType.Function)
									{
										select[1] = terms[select[0]].Text.Length;
										break;
									}

									select[1] = 0;
									break;
								}
							}
						}
						
						// For Shift+Right, the selection's first term follows the caret, and
						// position_selection may widen select_1. If the range then starts after
						// the caret, the caret jumps to that start with index -1.
						if(SetEntry == menu.MenuNewEntry_shift_RightArrow)
						{
							select_1[0] = select[0];
							position_selection();
							
							if(select_1[0] > select[0])
							{
								select[0] = select_1[0];
							}
							select[1] = -1;
						}
						return;
					}

					// With the caret at -1, the caret leaves the current term. temp is the term
					// just after the landing spot: the term itself for an operand, or
					// IB(select[0]) for other terms, unless the IB tests below move to
					// IP(select[0]) and return first.
					int temp = select[0];
					if(terms[select[0]].Type != TermType.Operand)
					{
						// When IB gives the same result for this term and for IP(select[0]), the
						// caret moves to IP(select[0]) and stops there. Without Shift+Right, it
						// lands at the last character when the term changed and KindOfTerm holds
						// for the new one.
						if(IB(IP(select[0])) == IB(select[0]))
						{
							int previous = select[0];
							select[0] = IP(select[0]);
							
							if(SetEntry == menu.MenuNewEntry_shift_RightArrow)
							{
								select_1[0] = select[0];
								position_selection();
								
								if(select_1[0] > select[0]) select[0] = select_1[0];
								select[1] = -1;
							}
							else if(previous != select[0] && KindOfTerm(select[0]))
							{
								select[1] = terms[select[0]].Text.Length - 1;
							}
							
							return;
						}

						temp = IB(select[0]);
					}
					else
					{
						// An operand that equals the IB result of IP(select[0]) moves to
						// IP(select[0]). The caret goes to the last character when KindOfTerm
						// holds there, or to -1 otherwise.
						if(IB(IP(select[0])) == select[0])
						{
							select[0] = IP(select[0]);
							
							if(KindOfTerm(select[0]))
							{
								select[1] = terms[select[0]].Text.Length - 1;
							}
							else
							{
								select[1] = -1;
							}
							
							if(SetEntry == menu.MenuNewEntry_shift_RightArrow)
							{
								select_1[0] = select[0];
								position_selection();
								
								if(select_1[0] > select[0]) select[0] = select_1[0];
								select[1] = -1;
							}
							return;
						}
					}
					
					// The caret lands on the term just before temp, placed by the per-type rule.
					// Example: an operand at index 4 that fails the IB test lands on term 3, at
					// Text.Length - 1 if term 3 is an operand.
					if(temp > -1)
					{
						select[0] = temp - 1;
						if(terms[select[0]].Type == TermType.Operand)
						{
							select[1] = terms[select[0]].Text.Length - 1;
						}
						else if(terms[select[0]].Type == TermType.Function)
						{
							select[1] = terms[select[0]].Text.Length;
						}
						else
						{
							select[1] = 0;
						}
					}

					if(SetEntry == menu.MenuNewEntry_shift_RightArrow)
					{
						select_1[0] = select[0];
						position_selection();
						
						if(select_1[0] > select[0]) select[0] = select_1[0];
						select[1] = -1;
					}
					return;
				}
				
				else if(	SetEntry == menu.MenuNewEntry_RightArrow
				        	||	SetEntry == menu.MenuNewEntry_shift_in_Smart_Right_Arrow
				            ||	SetEntry == menu.MenuNewEntry_shift_in_Smart_left_Arrow
				        	||	SetEntry == menu.MenuNewEntry_LeftArrow)
				{
					// Smart left with Shift starts a selection on the current term if none exists.
					// With any of the other three keys, if the selection has an end, the caret
					// jumps to that last term and the selection is cleared without moving further.
					if(SetEntry == menu.MenuNewEntry_shift_in_Smart_left_Arrow)
					{
						if(select_1[0] == -1 || select_1[1] == -1)
						{
							select_1[0] = select[0];
							select_1[1] = select[0];
							
							position_selection();
						}
					}
					else
					{
						if(select_1[1] != -1)
						{
							select[0] = select_1[1];
							
							if(terms[select[0]].Type == TermType.Operand)
							{
								select[1] = terms[select[0]].Text.Length - 1;
							}
							else if(terms[select[0]].Type == TermType.Function)
							{
								select[1] = terms[select[0]].Text.Length;
							}
							else
							{
								select[1] = 0;
							}
							
							select_1[0] = select_1[1] = -1;
							return;
						}
					}

					// Inside an operand, or a term where KindOfTerm holds, the caret moves one
					// character right, or to the last character for smart right, until it reaches
					// Text.Length - 1.
					int at = select[0];
					if(select[1] < terms[select[0]].Text.Length - 1)
					{
						if(terms[select[0]].Type == TermType.Operand
						   || KindOfTerm(select[0]))
						{
							if(SetEntry == menu.MenuNewEntry_shift_in_Smart_Right_Arrow)
							{
								select[1] = terms[select[0]].Text.Length - 1;
							}
							else
							{
								select[1] += 1;
							}
							return;
						}
						else if (select[1] != 0)
						{
							at = IB(select[0]);
							for (int i = select[0] - 1; i >= 0; i--)
							{
								if(at == IB(i))
								{
									select[0] = i;
									return;
								}
							}
						}
					}

					// A function with the caret on its last name character moves to the nearest
					// earlier term with the same IB result, with the caret at -1.
					if(terms[select[0]].Type == TermType.Function && select[1] == terms[select[0]].Text.Length - 1)
					{
						at = IB(select[0]);
						for (int i = select[0] - 1; i >= 0; i--)
						{
							if(at == IB(i))
							{
								select[0] = i;
								select[1] = -1;
								return;
							}
						}
					}
					else if(at + 1 < terms.Length)
					{
						// Otherwise the move goes forward from at + 1 toward IP(at). A parent
						// whose text equals the Precalculating entry is stepped over when another
						// term follows it.
						int ip = IP(at);
						if(terms[ip].Text == menu.MenuNewEntry_Precalculating && terms.Length > ip + 1)
						{
							select[0] = ip + 1;
							select[1] = -1;
						}
						else if(ip - (at + 1) == 0 || (ip - (at + 1) <= 2
						                               && (terms[ip].Text == Functions.Mat || terms[ip].Text == Functions.Sys
						                                   || terms[ip].Text == Functions.Line)))
						{
							// The parent is taken directly when it is the next term, or when the
							// only terms between are the two size terms of a Mat, Sys or Line.
							select[0] = ip;
							if(terms[select[0]].Type == TermType.Function)
							{
								select[1] = terms[select[0]].Text.Length;
							}
							else
							{
								select[1] = 0;
							}
						}
						else
						{
							// Otherwise the search runs back from the parent to the term whose
							// parent has IB result at + 1. It lands on that parent at -1, and
							// smart left with Shift also extends select_1[1]. If no such term is
							// found, the caret moves to at + 1.
							select[1] = -1;

							for (int i = ip; i >= at + 1; i--)
							{
								if(at + 1 == IB(IP(i)))
								{
									select[0] = IP(i);
									
									if(SetEntry == menu.MenuNewEntry_shift_in_Smart_left_Arrow)
									{
										select_1[1] = select[0];
										position_selection();
										
										if(select_1[1] < select[0]) select[0] = select_1[1];
										if(terms[select[0]].Type == TermType.Operand)
										{
											select[1] = terms[select[0]].Text.Length - 1;
										}
										else
										{
											select[1] = 0;
										}
									}

									return;
								}
							}

							select[0] = at + 1;
						}
					}

					// Smart left with Shift extends the selection end to the caret's term and
					// keeps the caret at or before that end: at the last character of an operand,
					// or at 0 otherwise.
					if(SetEntry == menu.MenuNewEntry_shift_in_Smart_left_Arrow)
					{
						select_1[1] = select[0];
						position_selection();
						
						if(select_1[1] < select[0]) select[0] = select_1[1];
						if(terms[select[0]].Type == TermType.Operand)
						{
							select[1] = terms[select[0]].Text.Length - 1;
						}
						else
						{
							select[1] = 0;
						}
					}
					return;
				}
				
				else if (SetEntry == menu.MenuNewEntry_Ctrl_Home)
				{
					// Ctrl+Home puts the caret on the first term, before its first character.
					select[0] = 0;
					select[1] = -1;
					return;
				}
				else if(SetEntry == menu.MenuNewEntry_End)
				{
					// End puts the caret on the last term: after its last character if it is an
					// operand, at 0 otherwise.
					select[0] = Terms.Length - 1;
					select[1] = Terms[Terms.Length - 1].Type == TermType.Operand
										? Terms[Terms.Length - 1].Text.Length - 1 : 0;
					return;
				}

				else if(SetEntry == menu.MenuNewEntry_CtrlA)
				{
					// Ctrl+A selects every term, from 0 through Terms.Length - 1, and leaves the
					// caret where it is.
					select_1 = new int[] { 0, Terms.Length - 1 };
					return;
				}
				
				else if(!IsNullTerm(terms[select[0]].Text, select[1]) && SetEntry == menu.MenuNewEntry_Tabulation)
				{
					// Tabulation steps the caret through operator, function and bracket terms. A
					// function whose caret is at neither -1 nor Text.Length first moves its caret
					// to Text.Length. Otherwise a positive caret resets to 0, and a caret on the
					// last term wraps to index 0.
					select_1[0] = select_1[1] = -1;
					
					if(select[1] != -1 && select[1] != terms[select[0]].Text.Length && terms[select[0]].Type == TermType.Function)
					{
						select[1] = terms[select[0]].Text.Length;
					}
					else
					{
						if(select[1] > 0) select[1] = 0;
						if(select[0] + 1 >= terms.Length) select[0] = 0;
					}
					
					// The caret moves to the next operator, function or bracket after select[0]. A
					// caret of -1 stays -1; otherwise the per-type rule places it. If no such term
					// exists, the index stays where it was.
					for (int i = select[0] + 1; i < terms.Length; i++)
					{
						if(terms[i].Type == TermType.Operator || terms[i].Type == TermType.Function || terms[i].Type == TermType.Bracket)
						{
							select[0] = i;
							if(select[1] == -1) break;
							if(terms[select[0]].Type == TermType.Function)
							{
								select[1] = terms[select[0]].Text.Length;
							}
							else
							{
								select[1] = 0;
							}
							break;
						}
					}

					return;
				}
				
				else if(IsNullTerm(terms[select[0]].Text, select[1]) && SetEntry == menu.MenuNewEntry_Tab)
				{
					// Where IsNullTerm holds, Tab becomes the Precalculating text. The evaluation
					// check near the top has already passed, so this text goes through the
					// insertion branches below and does not start an evaluation.
					SetEntry = menu.MenuNewEntry_Precalculating;
				}
				
				else if(SetEntry == menu.MenuNewEntry_quotationmark)
				{
					// quotationmark deletes forward. With one term selected, that term's text
					// becomes Functions.Pr. With several terms selected, the whole range is
					// replaced by one copy of newTerm.
					if(select_1[0] != -1 && select_1[1] != -1)
					{
						if(select_1[0] == select_1[1])
						{
							terms[select_1[0]].Text = Functions.Pr;
							select[1] = 0;
						}
						else if(select_1[0] != select_1[1])
						{
							// One slot remains, so the length drops by select_1[1] - select_1[0].
							// Example: 7 terms with selection 2..4 become 5 terms: old 0 and 1, a
							// new slot at 2, then old 5 and 6.
							Term[] tempTerms = new Term[terms.Length - (select_1[1] - select_1[0])];
							int count = 0;

							for (; count < select_1[0]; count++)
							{
								tempTerms[count] = terms[count];
							}
							select[0] = count;
							select[1] = 0;

							tempTerms[count++] = new Term(newTerm);

							int i = select_1[1] + 1;
							while(count < tempTerms.Length)
							{
								tempTerms[count] = terms[i];
								count++;
								i++;
							}
							terms = tempTerms;
						}
						select_1[0] = select_1[1] = -1;
						
						UpdateMem();
					}
					else if(terms[select[0]].Type == TermType.Operand)
					{
						// For an operand, LaunchEditor removes the character after the caret, at
						// index select[1] + 1. A one-character operand becomes Functions.Pr
						// instead, and if that next character matches the first Demarcation
						// character, the whole term is selected instead of edited.
						if(select[1] < terms[select[0]].Text.Length - 1)
						{
							if(terms[select[0]].Text.Length == 1)
							{
								LaunchEditor(select[0], Functions.Pr);
							}
							else if(terms[select[0]].Text[select[1]+1] == menu.MenuNewEntry_Demarcation[0])
							{
								select_1[0] = select_1[1] = select[0];
								select[1] = terms[select[0]].Text.Length;
							}
							else
							{
								LaunchEditor(select[0], terms[select[0]].Text.Remove(select[1]+1, 1));
							}
						}
						UpdateMem();

						OptimizeNearlyEval(select[0]);
					}
					else if(terms[select[0]].Type == TermType.Function && select[1] < terms[select[0]].Text.Length - 1
							&& KindOfTerm(select[0]))
					{
						// For a function where KindOfTerm holds, the name loses the character
						// after the caret. A one-character name turns into a Lex.PL bracket term
						// when it has one child, or into Functions.Pr otherwise.
						if(terms[select[0]].Text.Length == 1)
						{
							if(terms[select[0]].ChildCount == 1)
							{
								LaunchEditor(select[0], Lex.PL, TermType.Bracket);
							}
							else
							{
								LaunchEditor(select[0], Functions.Pr);
							}
						}
						else
						{
							LaunchEditor(select[0], terms[select[0]].Text.Remove(select[1]+1, 1));
						}

						UpdateMem();

						OptimizeNearlyEval(select[0]);
					}

					return;
				}

				else if(SetEntry == menu.MenuNewEntry_backspace || SetEntry == menu.MenuNewEntry_Delete)
				{
					// Backspace and Delete share this path. An existing selection is removed as
					// for quotationmark, except that a single selected term is emptied only when
					// it is an operand.
					if(select_1[0] != -1 && select_1[1] != -1)
					{
						if(select_1[0] == select_1[1] && terms[select_1[0]].Type == TermType.Operand)
						{
							terms[select_1[0]].Text = Functions.Pr;
							select[1] = 0;
						}
						else if(select_1[0] != select_1[1])
						{
							Term[] tempTerms = new Term[terms.Length - (select_1[1] - select_1[0])];
							int count = 0;
							
							for (; count < select_1[0]; count++)
							{
								tempTerms[count] = terms[count];
							}
							
							select[0] = count;
							select[1] = 0;
							
							tempTerms[count++] = new Term(newTerm);
							
							int i = select_1[1] + 1;
							while(count < tempTerms.Length)
							{
								tempTerms[count] = terms[i];
								count++;
								i++;
							}
							
							terms = tempTerms;
						}
						select_1[0] = select_1[1] = -1;
						
						UpdateMem();
					}
					else if(select[1] == -1)
					{
						// With the caret at -1, the terms after the current one are scanned for
						// the first structure that contains it. The action then depends on that
						// structure: a binary operator, a function where KindOfTerm holds, a Line,
						// Sys or Mat, or any other non-operand.
						for (int i = select[0] + 1; i < terms.Length; i++)
						{
							// This matches a binary operator whose second operand's span, starting
							// at IB(mem[i].pm[1]), covers the current term.
							if(	terms[i].Type == TermType.Operator && terms[i].ChildCount == 2
							   && select[0] <= i && select[0] >= IB(mem[i].pm[1]))
							{
								// For a non-Pow operator when the current term's text is not
								// Functions.Pr: if the first operand is a single term with text
								// Functions.Pr, that operand and the operator are removed and the
								// caret moves back one term. Otherwise the operator's text becomes
								// Functions.Pow.
								if(terms[i].Text != Functions.Pow && terms[select[0]].Text != Functions.Pr)
								{
									if(IB(mem[i].pm[0]) == mem[i].pm[0]
									   && terms[mem[i].pm[0]].Text == Functions.Pr)
									{
										// Two terms are dropped. The copy skips mem[i].pm[0] once,
										// then skips one more term from mem[i].pm[1] on. Example:
										// pm[0] = 2 and pm[1] = 4 in 7 terms keep old 0, 1, 3, 4
										// and 6.
										Term[] tempTerms = new Term[terms.Length - 2];

										int count = 0;
										for (; count < mem[i].pm[0]; count++)
										{
											tempTerms[count] = terms[count];
										}

										for (; count < mem[i].pm[1]; count++)
										{
											tempTerms[count] = terms[count+1];
										}

										for (; count < tempTerms.Length; count++)
										{
											tempTerms[count] = terms[count+2];
										}
										terms = tempTerms;
										
										select[0]--;
										select[1] = -1;
										break;
									}
									
									terms[i].Text = Functions.Pow;
									break;
								}
								else
								{
									// This applies to Pow, or when the current text is
									// Functions.Pr, and needs both operands to be single terms at
									// i - 2 and i - 1. The two operands and the operator then
									// collapse into one operand that joins the two texts, leaving
									// out any equal to Functions.Pr. Example: 12 and 3 give 123
									// with the caret at 2.
									if(IB(mem[i].pm[0]) == i - 2)
									{
										Term[] tempTerms = new Term[terms.Length - 2];
										
										int count = 0;
										for (; count < mem[i].pm[0]; count++)
										{
											tempTerms[count] = terms[count];
										}
										
										select[0] = count;
										
										string str = (terms[select[0]].Text != Functions.Pr
										              ? terms[select[0]].Text : String.Empty)
											+ (terms[select[0]+1].Text != Functions.Pr
											   ? terms[select[0]+1].Text : String.Empty);
										tempTerms[count++] = str != String.Empty
											? new Term(str, TermType.Operand, 0) : new Term(newTerm);
										
										select[1] = tempTerms[count - 1].Text.Length - 1;
										
										for (; count < tempTerms.Length; count++)
										{
											tempTerms[count] = terms[count+2];

										}                                   
										terms = tempTerms;
										
										break;
									}
									
									// When the current term's text is Functions.Pr, that term and
									// the term after it are removed, and the caret goes to the end
									// of the previous term.
									if(terms[select[0]].Text == Functions.Pr)
									{
										Term[] tempTerms = new Term[terms.Length - 2];
										
										int count = 0;
										for (; count < select[0]; count++)
										{
											tempTerms[count] = terms[count];
										}
										
										select[0] = count - 1;
										if(tempTerms[select[0]].Type == TermType.Operand)
										{
											select[1] = tempTerms[select[0]].Text.Length - 1;
										}
										else if(tempTerms[select[0]].Type == TermType.Function)
										{
											select[1] = tempTerms[select[0]].Text.Length;
										}
										else
										{
											select[1] = 0;
										}
										
										for (; count < tempTerms.Length; count++)
										{
											tempTerms[count] = terms[count+2];
										}
										terms = tempTerms;
										break;
									}
									break;
								}
							}
							
							// A function argument whose text is Functions.Pr is removed and the
							// function's ChildCount drops by one. If it was the only argument, the
							// function term becomes an operand. If it was the first of several,
							// the caret goes to the next argument; otherwise it goes to the end of
							// the previous term.
							if(KindOfTerm(i) && terms[i].Type == TermType.Function && IB(i) <= select[0]
							   && terms[select[0]].Type == TermType.Operand && terms[select[0]].Text == Functions.Pr)
							{
								Term[] tempTerms = new Term[terms.Length - 1];
								
								if(mem[i].pm[0] == select[0])
								{
									if(terms[i].ChildCount == 1)
									{
										int count = 0;
										for (; count < select[0]; count++)
										{
											tempTerms[count] = terms[count];
										}
										
										select[1] = terms[select[0] + 1].Text.Length - 1;
										
										for (; count < tempTerms.Length; count++)
										{
											tempTerms[count] = terms[count+1];
										}
										terms[i].Type = TermType.Operand;
									}
									else
									{
										int count = 0;
										for (; count < select[0]; count++)
										{
											tempTerms[count] = terms[count];
										}
										
										
										select[0] = mem[i].pm[1] - 1;
										if(terms[select[0] + 1].Type == TermType.Operand)
										{
											select[1] = terms[select[0] + 1].Text.Length - 1;
										}
										else if(terms[select[0] + 1].Type == TermType.Function)
										{
											select[1] = terms[select[0] + 1].Text.Length;
										}
										else
										{
											select[1] = 0;
										}
										
										for (; count < tempTerms.Length; count++)
										{
											tempTerms[count] = terms[count+1];
										}
										
									}
								}
								else
								{
									int count = 0;
									for (; count < select[0]; count++)
									{
										tempTerms[count] = terms[count];
									}
									
									select[0] = count - 1;
									if(tempTerms[select[0]].Type == TermType.Operand)
									{
										select[1] = tempTerms[select[0]].Text.Length - 1;
									}
									else if(tempTerms[select[0]].Type == TermType.Function)
									{
										select[1] = tempTerms[select[0]].Text.Length;
									}
									else
									{
										select[1] = 0;
									}

									for (; count < tempTerms.Length; count++)
									{
										tempTerms[count] = terms[count+1];
									}
								}

								terms[i].ChildCount -= 1;
								terms = tempTerms;
								break;
							}

							// This applies to a Line, Sys or Mat with more than three children
							// whose two preceding terms are operands, one of them Lex.Comma. Its
							// element with text Functions.Pr is removed, and the size operand is
							// lowered by one.
							if(terms[i].Text == Functions.Line || terms[i].Text == Functions.Sys || terms[i].Text == Functions.Mat)
							{
								if(mem[i].pm[0] <= select[0] && terms[i].Type == TermType.Function
								   && terms[i].ChildCount > 3
								   && terms[i-1].Type == TermType.Operand && terms[i-2].Type == TermType.Operand)
								{
									if(terms[i-1].Text == Lex.Comma || terms[i-2].Text == Lex.Comma)
									{
										if(terms[select[0]].Type == TermType.Operand && terms[select[0]].Text == Functions.Pr)
										{
											Term[] tempTerms = new Term[terms.Length - 1];

											int count = 0;
											for (; count < select[0]; count++)
											{
												tempTerms[count] = terms[count];
											}

											if(mem[i].pm[0] < select[0])
											{
												select[0] = count - 1;
												if(tempTerms[select[0]].Type == TermType.Operand)
												{
													select[1] = tempTerms[select[0]].Text.Length - 1;
												}
												else if(tempTerms[select[0]].Type == TermType.Function)
												{
													select[1] = tempTerms[select[0]].Text.Length;
												}
												else
												{
													select[1] = 0;
												}

												for (; count < tempTerms.Length; count++)
												{
													tempTerms[count] = terms[count+1];
												}
											}
											else if(mem[i].pm[0] == select[0])
											{
												for (; count < tempTerms.Length; count++)
												{
													tempTerms[count] = terms[count+1];
												}

												select[0] = mem[i].pm[1] - 1;
												if(tempTerms[select[0]].Type == TermType.Operand)
												{
													select[1] = tempTerms[select[0]].Text.Length - 1;
												}
												else if(tempTerms[select[0]].Type == TermType.Function)
												{
													select[1] = tempTerms[select[0]].Text.Length;
												}
												else
												{
													select[1] = 0;
												}
											}                                     

											// The size operand sits right before the function, or
											// two places back when that spot holds Lex.Comma.
											// Example: a Line ending in 3 and Lex.Comma gets
											// dimension 2, so terms[i-2] goes from 3 to 2.
											int dimension = terms[i-1].Text != Lex.Comma ? 1 : 2;
											Term sizeTerm = terms[i-dimension];
											sizeTerm.Text = Convert.ToInt32(terms[i-dimension].Text) - 1 +"";
											terms[i].ChildCount -= 1;

											terms = tempTerms;
											break;

										}
									}
								}
							}
							
							// Any other non-operand whose span starts at or before the current
							// term is selected whole, from IB(i) to i, instead of being deleted.
							// The next Backspace then removes it through the selection path.
							if(terms[i].Type != TermType.Operand && IB(i) <= select[0])
							{
								select_1[0] = IB(i);
								select_1[1] = i;
								break;
							}
						}

						UpdateMem();
					}
					else if(terms[select[0]].Type == TermType.Operand)
					{
						// With the caret on a character of an operand, that character is removed
						// (select[1] itself, not the one after as in quotationmark) and the caret
						// steps left. A one-character operand becomes Functions.Pr, and a
						// Demarcation character selects the whole term instead.
						if(select[1] > -1)
						{
							if(terms[select[0]].Text.Length == 1)
							{
								LaunchEditor(select[0], Functions.Pr);
							}
							else if(terms[select[0]].Text[select[1]] == menu.MenuNewEntry_Demarcation[0])
							{
								select_1[0] = select_1[1] = select[0];
								select[1] = terms[select[0]].Text.Length;
							}
							else
							{
								LaunchEditor(select[0], terms[select[0]].Text.Remove(select[1], 1));
							}
							select[1] -= 1;
						}
						
						OptimizeNearlyEval(select[0]);

						UpdateMem();
					}
					else if(terms[select[0]].Type == TermType.Function && select[1] != terms[select[0]].Text.Length)
					{
						// A function name is edited the same way when the caret is not at
						// Text.Length, and a one-character name turns into a bracket or
						// Functions.Pr as above.
						if(select[1] > -1)
						{
							if(terms[select[0]].Text.Length == 1)
							{
								if(terms[select[0]].ChildCount == 1)
								{
									LaunchEditor(select[0], Lex.PL, TermType.Bracket);
								}
								else
								{
									LaunchEditor(select[0], Functions.Pr);
								}

							}
							else
							{
								LaunchEditor(select[0], terms[select[0]].Text.Remove(select[1], 1));
							}
							select[1] -= 1;
						}

						OptimizeNearlyEval(select[0]);

						UpdateMem();
					}
					else if(select[1] == 0 || (terms[select[0]].Type == TermType.Function && select[1] == terms[select[0]].Text.Length))
					{
						// A caret at 0, or at a function's Text.Length, selects the whole span
						// from IB(select[0]) to the current term, ready for the next deletion.
						select_1[0] = IB(select[0]);
						select_1[1] = select[0];
					}
					return;
				}

				// Insertion starts here. Entries that produce a single Term set term. The
				// backslash, argument-separator and Mat entries splice the array themselves and
				// leave term empty, so they stop after UpdateMem.
				Term term = Term.Empty;

				if(SetEntry == Lex.PL)
				{
					if(rename) RenameExpressions();

					// Lex.PL alone becomes a bracket with one child.
					term = new Term(Lex.PL, TermType.Bracket, 1);
				}
				else if(MathMethods.Priority(SetEntry) <= 11 && SetEntry != GlobalParams.ArgumentsSeparator.ToString())
				{
					if(rename) RenameExpressions();
					
					// Entries with Priority of 11 or less, other than the separator, become
					// operators. square_root and square_or_power are always unary. Greater,
					// unknown_values_true, multiplication and subtraction are unary only with no
					// selection and with the caret at -1 or on an operand whose text is
					// Functions.Pr. All others are binary.
					term = new Term(SetEntry, TermType.Operator, (SetEntry == menu.MenuNewEntry_square_root
					                || SetEntry == menu.MenuNewEntry_square_or_power || (select[1] == -1
					                                           || (terms[select[0]].Type == TermType.Operand
					                                               && terms[select[0]].Text == Functions.Pr))
					                             && (SetEntry == menu.MenuNewEntry_Greater || SetEntry == menu.MenuNewEntry_unknown_values_true
					                                 || SetEntry == menu.MenuNewEntry_multiplication || SetEntry == menu.MenuNewEntry_subtraction)) && select_1[0] == -1
					                && select_1[1] == -1 ? 1 : 2);
				}
				else if (SetEntry.StartsWith("\\") && SetEntry != "\\")
				{
					if(rename) RenameExpressions();
					KP();
					
					// A backslash followed by more text splices in an operand named by that text,
					// then a binary backslash operator. A unary unknown_values_true goes before
					// the backslash when the text began with that character, and a Lex.PL bracket
					// goes first when the current term is an operator. The caret ends on the
					// backslash term.
					String str = SetEntry.TrimStart("\\".ToCharArray());

					if(str.StartsWith(menu.MenuNewEntry_unknown_values_true))
					{
						// TrimStart removes every leading copy of that character, not just the
						// first.
						str = str.TrimStart(menu.MenuNewEntry_unknown_values_true[0]);
						if(terms[select[0]].Type == TermType.Operator)
						{
							Term[] tempTerms = new Term[terms.Length + 4];
							int count = 0;
							for (; count <= select[0]; count++)
							{
								tempTerms[count] = terms[count];
							}

							tempTerms[count++] = new Term(Lex.PL, TermType.Bracket, 1);
							tempTerms[count++] = new Term(str, TermType.Operand, 0);
							tempTerms[count++] = new Term(menu.MenuNewEntry_unknown_values_true, TermType.Operator, 1);
							tempTerms[count++] = new Term("\\", TermType.Operator, 2);
							
							for (; count < tempTerms.Length; count++)
							{
								tempTerms[count] = terms[count-4];
							}
							
							select[0] = select[0] + 4;
							select[1] = 0;
							terms = tempTerms;
						}
						else
						{
							Term[] tempTerms = new Term[terms.Length + 3];
							int count = 0;
							for (; count <= select[0]; count++)
							{
								tempTerms[count] = terms[count];
							}
							
							tempTerms[count++] = new Term(str, TermType.Operand, 0);
							tempTerms[count++] = new Term(menu.MenuNewEntry_unknown_values_true, TermType.Operator, 1);
							tempTerms[count++] = new Term("\\", TermType.Operator, 2);
							for (; count < tempTerms.Length; count++)
							{
								tempTerms[count] = terms[count-3];
								
							}
							
							select[0] = select[0] + 3;
							select[1] = 0;
							terms = tempTerms;
						}
					}
					else if(terms[select[0]].Type == TermType.Operator)
					{
						Term[] tempTerms = new Term[terms.Length + 3];
						int count = 0;
						for(; count <= select[0]; count++)
						{
							tempTerms[count] = terms[count];
						}
						
						tempTerms[count++] = new Term(Lex.PL, TermType.Bracket, 1);
						tempTerms[count++] = new Term(str, TermType.Operand, 0);
						tempTerms[count++] = new Term("\\", TermType.Operator, 2);
						
						for (; count < tempTerms.Length; count++)
						{
							tempTerms[count] = terms[count-3];
						}
						
						select[0] = select[0] + 3;
						select[1] = 0;
						terms = tempTerms;
					}
					else
					{
						Term[] tempTerms = new Term[terms.Length + 2];
						int count = 0;

						for (; count <= select[0]; count++)
						{
							tempTerms[count] = terms[count];
						}

						tempTerms[count++] = new Term(str, TermType.Operand, 0);
						tempTerms[count++] = new Term("\\", TermType.Operator, 2);
						
						for (; count < tempTerms.Length; count++)
						{
							tempTerms[count] = terms[count-2];

						}

						select[0] = select[0] + 2;
						select[1] = 0;
						terms = tempTerms;
					}
				}
				
				else if(!IsNullTerm(terms[select[0]].Text, select[1])
				        && SetEntry == GlobalParams.ArgumentsSeparator.ToString())
				{
					// The separator walks up from the caret with IP until it reaches a function,
					// stopping when IP returns the index it was given. A new argument goes right
					// after j, the child on that path, or before j's span when the caret is at -1,
					// and the caret moves onto it.
					for (int i = IP(select[0]), j = select[0]; i != j; j = i, i = IP(i))
					{
						if(terms[i].Type == TermType.Function)
						{
							Term[] tempTerms = new Term[terms.Length + 1];
							
							if(select[1] == -1) j = IB(j) - 1;
							
							int count = 0;
							for (; count <= j; count++)
							{
								tempTerms[count] = terms[count];
							}
							
							if(terms[i].Text == Functions.Mat || terms[i].Text == Functions.Line
							   || terms[i].Text == Functions.Sys)
							{
								// Mat, Line and Sys only grow when their two trailing terms are
								// Lex.Comma and an operand starting with a digit, and then the
								// size operand goes up by one. Any other layout ends the loop
								// without inserting anything.
								if(terms[i].ChildCount > 2
								   && (terms[i-1].Text == Lex.Comma
								       && Char.IsDigit(terms[i-2].Text[0])
								       || terms[i-2].Text == Lex.Comma
								       && Char.IsDigit(terms[i-1].Text[0])))
								{
									// Example: a Line ending in 2 and Lex.Comma gives n = 2, and
									// the size goes from 2 to 3.
									int n = terms[i-1].Text == Lex.Comma ? 2 : 1;
									Term sizeTerm = terms[i - n];
									sizeTerm.Text = Convert.ToInt32(terms[i-n].Text) + 1 +"";
								}
								else
								{
									break;
								}
							}                           
							
							terms[i].ChildCount += 1;
							
							select[0] = count;
							select[1] = 0;
							
							tempTerms[count++] = new Term(newTerm);

							for (; count < tempTerms.Length; count++)
							{
								tempTerms[count] = terms[count-1];
							}
							terms = tempTerms;

							break;
						}
					}
				}
				else if(SetEntry != Lex.PL && SetEntry.TrimEnd(GlobalParams.ArgumentsSeparator).EndsWith(Lex.PL))
				{
					if(rename) RenameExpressions();

					// For function entries, name is the entry without its trailing separators and
					// Lex.PL characters. The child count comes from this table and is 1 for any
					// name not listed.
					int childCount = 1;
					string name = SetEntry.TrimEnd(GlobalParams.ArgumentsSeparator).TrimEnd(Lex.PL[0]);

					if(name == Functions.El || name == Functions.WFile || name == Functions.Mod || name == Functions.Nthroot
					   || name == Functions.While || name == Functions.Log || name == Functions.Perc || name == Functions.Col
					   || name == Functions.Row || name == Functions.Diff || name == Functions.Xy2pol || name == Functions.Pol2xy
					   || name == Functions.Round || name == Functions.Solve || name == Functions.Range)
					{
						childCount = 2;
					}
					else if(name == Functions.Lim || name == Functions.For || name == Functions.Alg
					        || name == Functions.Minor || name == Functions.Vminor || name == Functions.If)
					{
						childCount = 3;
					}
					else if(name == Functions.Sys || name == Functions.Line || name == Functions.Int)
					{
						childCount = 4;
					}
					else if(name == Functions.Submatrix)
					{
						childCount = 5;
					}
					else if(name == Functions.Mat)
					{
						childCount = 6;
					}

					// Separators in the entry override the table: childCount becomes 1 + Length
					// minus the index of the first separator. Example: an entry of length 6 whose
					// first separator is at index 4 gives 1 + 6 - 4 = 3.
					int separator = SetEntry.IndexOf(GlobalParams.ArgumentsSeparator);
					if(separator != -1)
					{
						childCount = 1 + SetEntry.Length - separator;
					}

					term = new Term(name, TermType.Function, childCount);
				}
				else if(SetEntry.StartsWith(Functions.Mat + Lex.PL) && SetEntry.EndsWith(menu.MenuNewEntry_adfafasdf))
				{
					// rows is the second piece after splitting on Lex.PL, ';' and ','. cols is the
					// second piece after splitting on ';', ',' and the first adfafasdf character.
					// Convert.ToInt32 throws FormatException if a piece is not an integer, and
					// this try block has no catch.
					int rows = Convert.ToInt32(SetEntry.Split(Lex.PL[0], ';', ',')[1]);
					int cols = Convert.ToInt32(SetEntry.Split(';', ',', menu.MenuNewEntry_adfafasdf[0])[1]);

					// When the caret is at -1 on a unary operator, the matrix becomes that
					// operator's new first operand. The rows*cols element slots, the rows and cols
					// operands and the Mat term go before the operator's operand span, and the
					// operator becomes binary.
					if(select[1] == -1 && terms[select[0]].Type == TermType.Operator && terms[select[0]].ChildCount == 1)
					{
						int tempTI = 0;
						// tempTI adds a Lex.PL bracket after the converted operator when the term
						// after that operator has Priority below 9 and is not a bracket.
						if(select[0]+1 < terms.Length && terms[select[0]].Type == TermType.Operator
						   && MathMethods.Priority(terms[select[0]+1].Text) < 9
						   && terms[select[0]+1].Type != TermType.Bracket)
						{
							tempTI = 1;
						}

						Term[] tempTerms = new Term[terms.Length + rows * cols + 3 + tempTI];
						int count = 0;
						int count3 = IB(mem[select[0]].pm[0]);
						int temp = count3;

						for (int k = 0; k < count3; k++)
						{
							tempTerms[count++] = terms[k];
						}

						for (int k = 0; k < rows * cols + 2; k++)
						{
							tempTerms[count++] = new Term(newTerm);
						}
						tempTerms[count - 2].Text = rows.ToString();
						tempTerms[count - 1].Text = cols.ToString();
						tempTerms[count++] = new Term(Functions.Mat, TermType.Function, rows * cols + 2);

						while(count <= select[0] + 1 + rows * cols + 2)
						{
							tempTerms[count++] = terms[count3++];
						}

						// The operator has moved right by rows * cols + 3 places, and that slot is
						// overwritten with a binary copy. Example: a 2 by 2 matrix with the
						// operator at index 5 puts the copy at 12.
						tempTerms[select[0] + 1 + rows * cols + 2] = new Term(terms[select[0]].Text, TermType.Operator, 2);

						if(tempTI != 0)
						{
							tempTerms[count++] = new Term(Lex.PL, TermType.Bracket, 1);
						}

						while(count < tempTerms.Length)
						{
							tempTerms[count++] = terms[count3++];
						}

						terms = tempTerms;
						select[0] = temp;
						select[1] = 0;
					}
					else
					{
						// Otherwise the current term stays as the first element, followed by rows
						// * cols - 1 new slots, the two size operands and Mat, rows * cols + 2
						// terms in all. Example: 2 by 3 adds 5 slots plus 2, 3 and Mat, 8 terms.
						Term[] tempTerms = new Term[terms.Length + rows * cols + 2];
						int count = 0;

						for (; count <= select[0]; count++)
						{
							tempTerms[count] = terms[count];
						}

						for (int k = 1; k < rows * cols; k++)
						{
							tempTerms[count++] = new Term(newTerm);
						}

						tempTerms[count++] = new Term(rows.ToString(), TermType.Operand, 0);
						tempTerms[count++] = new Term(cols.ToString(), TermType.Operand, 0);
						tempTerms[count++] = new Term(Functions.Mat, TermType.Function, rows * cols + 2);

						for (; count < tempTerms.Length; count++)
						{
							tempTerms[count] = terms[count - (rows * cols + 2)];
						}

						terms = tempTerms;
						select[1] = 0;
					}
				}
				else
				{
					// Any other entry becomes an operand holding the entry text.
					term = new Term(SetEntry, TermType.Operand, 0);
				}

				UpdateMem();

				// Branches that already spliced the array, or left term empty, stop here, and so
				// does an index out of range.
				if(term == Term.Empty || select[0] < 0 || select[0] >= terms.Length) return;

				// An operand entry, or any term typed where IsNullTerm holds, is merged into the
				// current term.
				if(IsNullTerm(terms[select[0]].Text, select[1]) || term.Type == TermType.Operand)
				{
					// A selection is removed first by a nested Backspace. For operator text longer
					// than one character the caret is lowered by one around the call, because the
					// nested call adds one on entry and removes it in its finally; that way it
					// sees the same caret as this call.
					if(select_1[0] != -1 && select_1[1] != -1)
					{
						if((IsOperator(terms[select[0]].Text) || IsNotOperator(terms[select[0]].Text))
						   && terms[select[0]].Text.Length > 1)
						{
							select[1]--;
							NewEntry(menu.MenuNewEntry_backspace);
							select[1]++;
						}
						else
						{
							NewEntry(menu.MenuNewEntry_backspace);
						}
					}

					// Where IsNullTerm is false, the standard decimal symbol is replaced by
					// GlobalParams.DecimalSymbol.
					if(!IsNullTerm(terms[select[0]].Text, select[1]) && term.Text == GlobalParams.DecimalSymbolStandard.ToString())
					{
						term.Text = GlobalParams.DecimalSymbol.ToString();
					}

					if(terms[select[0]].Type == TermType.Operand)
					{
						// An operand whose text is Functions.Pr is replaced by the entry, and
						// Demarcation is written twice. The caret is set from the new text before
						// LaunchEditor runs.
						if(terms[select[0]].Text == Functions.Pr)
						{
							select[1] = term.Text.Length - 1;
							if(term.Text == menu.MenuNewEntry_Demarcation)
							{
								LaunchEditor(select[0], term.Text + term.Text);
							}
							else
							{
								LaunchEditor(select[0], term.Text);
							}
						}
						else if(select[1] != -1 && Char.IsDigit(terms[select[0]].Text[0])
						        && (!MathMethods.IsNumber(term.Text[0].ToString()) || term.Text[0] == Lex.NonDigit[0])
						        && term.Text != GlobalParams.DecimalSymbol.ToString())
						{
							// Typing something non-numeric, or text starting with Lex.NonDigit,
							// into an operand that starts with a digit first inserts Lex.Mult and
							// then re-enters the entry. The new text then fills the slot after the
							// multiplication. The decimal symbol is exempt.
							NewEntry(Lex.Mult);
							NewEntry(SetEntry);
						}
						else if(!(!IsNullTerm(terms[select[0]].Text, select[1])
						          && term.Text == GlobalParams.DecimalSymbol.ToString()
						          && terms[select[0]].Text.IndexOf(GlobalParams.DecimalSymbol.ToString()) != -1))
						{
							// Otherwise the text is inserted after the caret. The one exception is
							// a decimal symbol typed into a term that already contains one, which
							// is dropped.
							if(IsOperator(terms[select[0]].Text) || IsNotOperator(terms[select[0]].Text))
							{
								if(select[1] == -1) select[1] += 1;
							}

							// When both IsNullTerm tests are true, Demarcation is stripped from
							// the typed text.
							if(	IsNullTerm(terms[select[0]].Text, select[1])
							   && IsNullTerm(term.Text, 0))
							{
								term.Text = term.Text.Replace(menu.MenuNewEntry_Demarcation, String.Empty);
							}

							// Example: 12 with the caret at 1, plus 3, gives 123 with the caret at
							// 2.
							LaunchEditor(select[0], terms[select[0]].Text.Insert(select[1]+1, term.Text));
							select[1] += term.Text.Length;
						}

						OptimizeNearlyEval(select[0]);
					}
					else if(terms[select[0]].Type == TermType.Function)
					{
						// Typing with the caret at a function's Text.Length appends the new
						// operand and a binary Lex.Mult after the function, so the function
						// becomes the first factor. The caret goes to the end of the new operand.
						if(select[1] == terms[select[0]].Text.Length)
						{
							Term[] tempTerms = new Term[terms.Length + 2];
							int count = 0;
							int count2 = 0;

							for (count2 = 0; count <= select[0]; count++, count2++)
							{
								tempTerms[count] = terms[count2];
							}

							tempTerms[count++] = term;
							tempTerms[count++] = new Term(Lex.Mult, TermType.Operator, 2);

							for (; count < tempTerms.Length; count++)
							{
								tempTerms[count] = terms[count-2];
							}

							terms = tempTerms;

							select[0]++;
							select[1] = term.Text.Length - 1;
						}
						else if(terms[select[0]].Text == Functions.Pr)
						{
							// A function whose text is Functions.Pr is renamed to the entry.
							// Otherwise, where KindOfTerm holds, the text goes into the name right
							// after the caret.
							LaunchEditor(select[0], term.Text);
							select[1] = terms[select[0]].Text.Length - 1;
						}
						else if(KindOfTerm(select[0]))
						{
							select[1]++;
							LaunchEditor(select[0], terms[select[0]].Text.Insert(select[1], term.Text));
						}

						OptimizeNearlyEval(select[0]);
					}
					else if(terms[select[0]].Type == TermType.Bracket)
					{
						if(select[1] == -1)
						{
							// With the caret at -1, a bracket becomes a function named by the
							// typed text.
							LaunchEditor(select[0], term.Text, TermType.Function);
							OptimizeNearlyEval(select[0]);
							select[1] = terms[select[0]].Text.Length - 1;
						}
					}
					else if(terms[select[0]].Type == TermType.Operator)
					{
						// After a Lex.Define or backslash operator, a Lex.Mult is inserted first
						// and the entry is typed again.
						if(terms[select[0]].Text == Lex.Define || terms[select[0]].Text == "\\")
						{
							NewEntry(Lex.Mult);
							NewEntry(SetEntry);
						}
						else if(terms[select[0]].ChildCount == 1 && select[1] == -1)
						{
							// With the caret at -1 on a unary operator, the operand becomes its
							// new first operand and the operator becomes binary. Example: with the
							// operator at 5 and its operand span starting at 3, the operand goes
							// to 3 and old 3 to 5 move to 4 to 6. The binary copy sits at 6, and
							// the caret lands on 3.
							int tempTI = 0;
							if(select[0]+1 < terms.Length && terms[select[0]].Type == TermType.Operator
							   && MathMethods.Priority(terms[select[0]+1].Text) < 9
							   && terms[select[0]+1].Type != TermType.Bracket)
							{
								tempTI = 1;
							}

							Term[] tempTerms = new Term[terms.Length + 1 + tempTI];
							int count = 0;
							int count3 = IB(mem[select[0]].pm[0]);
							int temp = count3;
							for (int k = 0; k < count3; k++)
							{
								tempTerms[count++] = terms[k];
							}
							
							tempTerms[count++] = term;
							
							while(count < select[0] + 2)
							{
								tempTerms[count++] = terms[count3++];
							}

							tempTerms[select[0] + 1] = new Term(terms[select[0]].Text, TermType.Operator, 2);

							if(tempTI != 0)
							{
								tempTerms[count++] = new Term(Lex.PL, TermType.Bracket, 1);
							}
							
							while(count < tempTerms.Length)
							{
								tempTerms[count++] = terms[count3++];
							}
							
							terms = tempTerms;
							select[0] = temp;
							select[1] = term.Text.Length - 1;
						}
					}
				}
				else if(term.Type == TermType.Bracket)
				{
					// selected is read before KP() runs. With no selection and the caret at the
					// end of an operand whose text is not Functions.Pr, that operand's text names
					// a function, and the function replaces it.
					bool selected = select_1[0] != -1 && select_1[1] != -1;

					KP();

					if(!selected && terms[select[0]].Type == TermType.Operand && terms[select[0]].Text != Functions.Pr
					   && select[1] == terms[select[0]].Text.Length - 1)
					{
						string name = terms[select[0]].Text;
						if(name == Functions.Mat)
						{
							// Mat replaces one operand with 12 terms: 9 element slots, two
							// Lex.DefaultMatrixDimension operands and an 11-child Mat, so the
							// array grows by 11.
							Term[] tempTerms = new Term[terms.Length + 11];
							int count = 0;
							for (; count < select[0]; count++)
							{
								tempTerms[count] = terms[count];
							}

							for (int k = 0; k < 9; k++)
							{
								tempTerms[count++] = new Term(newTerm);
							}

							tempTerms[count++] = new Term(Lex.DefaultMatrixDimension, TermType.Operand, 0);
							tempTerms[count++] = new Term(Lex.DefaultMatrixDimension, TermType.Operand, 0);
							tempTerms[count++] = new Term(name, TermType.Function, 11);

							for (; count < tempTerms.Length; count++)
							{
								tempTerms[count] = terms[count - 11];
							}

							terms = tempTerms;
							select[1] = 0;
						}
						else if(name == Functions.Line || name == Functions.Sys)
						{
							// Line and Sys replace it with two slots, Lex.DefaultDimension,
							// Lex.Comma and a 4-child function: 5 terms for 1.
							Term[] tempTerms = new Term[terms.Length + 4];
							int count = 0;
							for (; count < select[0]; count++)
							{
								tempTerms[count] = terms[count];
							}

							for (int k = 0; k < 2; k++)
							{
								tempTerms[count++] = new Term(newTerm);
							}

							tempTerms[count++] = new Term(Lex.DefaultDimension, TermType.Operand, 0);
							tempTerms[count++] = new Term(Lex.Comma, TermType.Operand, 0);
							tempTerms[count++] = new Term(name, TermType.Function, 4);

							for (; count < tempTerms.Length; count++)
							{
								tempTerms[count] = terms[count - 4];
							}

							terms = tempTerms;
							select[1] = 0;
						}
						else
						{
							// Any other name gets one slot and a 1-child function.
							Term[] tempTerms = new Term[terms.Length + 1];
							int count = 0;
							for (; count < select[0]; count++)
							{
								tempTerms[count] = terms[count];
							}

							tempTerms[count++] = new Term(newTerm);
							tempTerms[count++] = new Term(name, TermType.Function, 1);

							for (; count < tempTerms.Length; count++)
							{
								tempTerms[count] = terms[count - 1];
							}

							terms = tempTerms;
							select[1] = 0;
						}
					}
					else
					{
						// Otherwise the bracket goes right after the current term.
						Term[] tempTerms = new Term[terms.Length + 1];
						int count = 0;
						for (; count <= select[0]; count++)
						{
							tempTerms[count] = terms[count];
						}

						tempTerms[count++] = term;

						for (; count < tempTerms.Length; count++)
						{
							tempTerms[count] = terms[count - 1];
						}

						terms = tempTerms;
					}
				}
				else if(term.Type == TermType.Function)
				{
					KP();

					// With the caret at -1 on a unary operator, the ChildCount slots and the
					// function go before the operator's operand span and the operator becomes
					// binary, as for the Mat entry above.
					if(select[1] == -1 && terms[select[0]].Type == TermType.Operator && terms[select[0]].ChildCount == 1)
					{
						int tempTI = 0;
						if(select[0]+1 < terms.Length && terms[select[0]].Type == TermType.Operator
						   && MathMethods.Priority(terms[select[0]+1].Text) < 9
						   && terms[select[0]+1].Type != TermType.Bracket)
						{
							tempTI = 1;
						}

						Term[] tempTerms = new Term[terms.Length + term.ChildCount + 1 + tempTI];
						int count = 0;
						int count3 = IB(mem[select[0]].pm[0]);
						int temp = count3;

						for (int k = 0; k < count3; k++)
						{
							tempTerms[count++] = terms[k];
						}

						for (int k = 0; k < term.ChildCount; k++)
						{
							tempTerms[count++] = new Term(newTerm);
						}

						// The last two slots get the size layout: two Lex.DefaultDimension for
						// Mat, or Lex.DefaultDimension and Lex.Comma for Sys and Line.
						if(term.Text == Functions.Mat)
						{
							tempTerms[count - 2].Text = Lex.DefaultDimension;
							tempTerms[count - 1].Text = Lex.DefaultDimension;
						}
						else if(term.Text == Functions.Sys || term.Text == Functions.Line)
						{
							tempTerms[count - 2].Text = Lex.DefaultDimension;
							tempTerms[count - 1].Text = Lex.Comma;
						}

						tempTerms[count++] = term;

						while(count <= select[0] + 1 + term.ChildCount)
						{
							tempTerms[count++] = terms[count3++];
						}

						tempTerms[select[0] + 1 + term.ChildCount] = new Term(terms[select[0]].Text, TermType.Operator, 2);

						if(tempTI != 0)
						{
							tempTerms[count++] = new Term(Lex.PL, TermType.Bracket, 1);
						}

						while(count < tempTerms.Length)
						{
							tempTerms[count++] = terms[count3++];
						}

						terms = tempTerms;
						select[0] = temp;
						select[1] = 0;
					}
					else
					{
						// Otherwise the current term becomes the first argument, followed by
						// ChildCount - 1 slots and the function. If its text is not Functions.Pr
						// and the function takes more than one argument, the caret moves to the
						// first new slot.
						Term[] tempTerms = new Term[terms.Length + term.ChildCount];
						int count = 0;
						for (; count <= select[0]; count++)
						{
							tempTerms[count] = terms[count];
						}

						if(terms[select[0]].Text != Functions.Pr && term.ChildCount > 1)
						{
							select[0] += 1;
							select[1] = 0;
						}

						for (int k = 0; k < term.ChildCount - 1; k++)
						{
							tempTerms[count++] = new Term(newTerm);
						}

						if(term.Text == Functions.Mat)
						{
							tempTerms[count - 2].Text = Lex.DefaultDimension;
							tempTerms[count - 1].Text = Lex.DefaultDimension;
						}
						else if(term.Text == Functions.Sys || term.Text == Functions.Line)
						{
							tempTerms[count - 2].Text = Lex.DefaultDimension;
							tempTerms[count - 1].Text = Lex.Comma;
						}

						tempTerms[count++] = term;

						for (; count < tempTerms.Length; count++)
						{
							tempTerms[count] = terms[count - term.ChildCount];
						}

						terms = tempTerms;
					}
				}
				else if(term.Type == TermType.Operator)
				{
					KP();

					int index;
					// In this branch term.Type is always Operator, so the test comes down to a
					// caret other than -1 and a binary entry. That case uses the index
					// InsertInTerm returns; every other case uses IP(select[0]).
					if(select[1] != -1 && (term.Type != TermType.Operator || term.ChildCount != 1))
					{
						index = InsertInTerm(select[0], term);
					}
					else
					{
						index = IP(select[0]);
					}

					// If that term's text is Functions.Pow, it is replaced by the new operator's
					// text instead of adding a term, with one Lex.PL bracket inserted where
					// priorities call for it.
					if(terms[index].Text == Functions.Pow)
					{
						int position = mem[index].pm[0];
						int extra = 0;
						// The bracket goes after the first operand when that operand's Priority is
						// below the new operator's and the new one is at most 8; select[0] moves
						// one to follow the shift.
						if(MathMethods.Priority(terms[position].Text) < MathMethods.Priority(term.Text)
						   && MathMethods.Priority(term.Text) <= 8)
						{
							extra = 1;
							select[0] += 1;
						}
						else if(MathMethods.Priority(terms[index].Text) < 8)
						{
							// Otherwise, if Pow's Priority is below 8 and it is the last child of
							// an operator parent other than Lex.Define or backslash, the bracket
							// goes right after it.
							int parent = IP(index);
							if(terms[parent].Type == TermType.Operator && terms[parent].Text != Lex.Define
							   && terms[parent].Text != "\\" && parent != index
							   && index == mem[parent].pm[mem[parent].pm.Length - 1])
							{
								extra = 1;
								position = index;
								index--;
							}
						}

						Term[] tempTerms = new Term[terms.Length + extra];
						int count = 0;
						for (; count <= position; count++)
						{
							tempTerms[count] = terms[count];
						}

						if(extra == 1)
						{
							tempTerms[count++] = new Term(Lex.PL, TermType.Bracket, 1);
						}

						for (; count < tempTerms.Length; count++)
						{
							tempTerms[count] = terms[count - extra];
						}

						// The replaced term now sits at index + extra after the insertion.
						tempTerms[index + extra].Text = term.Text;
						terms = tempTerms;
					}
					else if(term.ChildCount == 1)
					{
						// For unary entries, extra adds a Lex.PL bracket after the new operator
						// when the caret term is the first child of Diff with 1 to 3 children, of
						// Sum or Product with 4, or of a backslash, or the second child of Int
						// with 2 or 4. It also does so for an operator parent of Priority at most
						// 8, above the new one, when the caret term is at or after its first
						// operand.
						int parent = IP(select[0]);
						int extra = 0;
						if(terms[parent].Text == Functions.Diff
						   && (terms[parent].ChildCount == 1 || terms[parent].ChildCount == 2 || terms[parent].ChildCount == 3)
						   && select[0] == mem[parent].pm[0]
						   || terms[parent].Text == Functions.Sum && terms[parent].ChildCount == 4 && select[0] == mem[parent].pm[0]
						   || terms[parent].Text == Functions.Product && terms[parent].ChildCount == 4 && select[0] == mem[parent].pm[0]
						   || terms[parent].Text == Functions.Int
						   && (terms[parent].ChildCount == 4 || terms[parent].ChildCount == 2) && select[0] == mem[parent].pm[1]
						   || terms[parent].Text == "\\" && select[0] == mem[parent].pm[0])
						{
							extra = 1;
						}
						else if(terms[parent].Type == TermType.Operator
						        && MathMethods.Priority(term.Text) < MathMethods.Priority(terms[parent].Text)
						        && MathMethods.Priority(terms[parent].Text) <= 8 && select[0] >= mem[parent].pm[0])
						{
							extra = 1;
						}

						// After an operand, the operator and any bracket follow it. If the
						// operand's text is not Functions.Pr, the caret moves onto the operator
						// for square_root (at 0) or when it was at -1.
						if(terms[select[0]].Type == TermType.Operand)
						{
							Term[] tempTerms = new Term[terms.Length + 1 + extra];
							int count = 0;
							for (; count <= select[0]; count++)
							{
								tempTerms[count] = terms[count];
							}

							tempTerms[count++] = term;

							if(extra == 1)
							{
								tempTerms[count++] = new Term(Lex.PL, TermType.Bracket, 1);
							}

							for (; count < tempTerms.Length; count++)
							{
								tempTerms[count] = terms[count - 1 - extra];
							}

							terms = tempTerms;

							if(terms[select[0]].Text != Functions.Pr && term.Text == menu.MenuNewEntry_square_root)
							{
								select[0] += 1;
								select[1] = 0;
							}
							else if(terms[select[0]].Text != Functions.Pr && select[1] == -1)
							{
								select[0] += 1;
							}
						}
						else
						{
							// For other terms, a caret at 0 places the operator right after the
							// term.
							if(select[1] == 0)
							{
								Term[] tempTerms = new Term[terms.Length + 1];
								int count = 0;
								for (; count <= select[0]; count++)
								{
									tempTerms[count] = terms[count];
								}

								tempTerms[count++] = term;

								for (; count < tempTerms.Length; count++)
								{
									tempTerms[count] = terms[count - 1];
								}

								terms = tempTerms;
							}
							else if(select[1] == -1)
							{
								// With the caret at -1 on a binary operator other than Lex.Define,
								// and an entry other than Greater, the operator's whole span gets
								// a Lex.PL bracket before the new operator. Otherwise only the
								// operator is added. The caret lands on the new operator at -1.
								if(term.Text != menu.MenuNewEntry_Greater && terms[select[0]].Type == TermType.Operator
								   && terms[select[0]].Text != Lex.Define && terms[select[0]].ChildCount == 2)
								{
									Term[] tempTerms = new Term[terms.Length + 2];
									int count = 0;
									int begin = IB(select[0]);

									for (; count < begin; count++)
									{
										tempTerms[count] = terms[count];
									}

									int i = begin;
									while(i <= select[0])
									{
										tempTerms[count++] = terms[i++];
									}

									tempTerms[count++] = new Term(Lex.PL, TermType.Bracket, 1);
									int position = count;
									tempTerms[count++] = term;

									i = select[0] + 1;
									while(i < terms.Length)
									{
										tempTerms[count++] = terms[i++];
									}

									select[0] = position;
									select[1] = -1;
									terms = tempTerms;
								}
								else
								{
									Term[] tempTerms = new Term[terms.Length + 1];
									int count = 0;
									int begin = IB(select[0]);

									for (; count < begin; count++)
									{
										tempTerms[count] = terms[count];
									}

									int i = begin;
									while(i <= select[0])
									{
										tempTerms[count++] = terms[i++];
									}

									int position = count;
									tempTerms[count++] = term;

									i = select[0] + 1;
									while(i < terms.Length)
									{
										tempTerms[count++] = terms[i++];
									}

									select[0] = position;
									select[1] = -1;
									terms = tempTerms;
								}
							}
						}
					}
					else if(term.ChildCount == 2)
					{
						// For binary entries on a unit or absolute term, a function or an operand
						// with the caret at 0 first moves the caret back one.
						if(mem[select[0]].Type == TermType.Function
						   || mem[select[0]].Type == TermType.Operand && select[1] == 0)
						{
							if(mem[select[0]].IsUnit || mem[select[0]].IsAbsolute)
							{
								select[1] -= 1;
							}
						}

						int parent = IP(select[0]);
						int extra = 0;
						// extra uses the same positions as above, except that the operator-parent
						// case needs the caret term to be exactly its first operand.
						if(terms[parent].Text == Functions.Diff
						   && (terms[parent].ChildCount == 1 || terms[parent].ChildCount == 2 || terms[parent].ChildCount == 3)
						   && select[0] == mem[parent].pm[0]
						   || terms[parent].Text == Functions.Sum && terms[parent].ChildCount == 4 && select[0] == mem[parent].pm[0]
						   || terms[parent].Text == Functions.Product && terms[parent].ChildCount == 4 && select[0] == mem[parent].pm[0]
						   || terms[parent].Text == Functions.Int
						   && (terms[parent].ChildCount == 4 || terms[parent].ChildCount == 2) && select[0] == mem[parent].pm[1]
						   || terms[parent].Text == "\\" && select[0] == mem[parent].pm[0])
						{
							extra = 1;
						}
						else if(terms[parent].Type == TermType.Operator
						        && MathMethods.Priority(term.Text) < MathMethods.Priority(terms[parent].Text)
						        && MathMethods.Priority(terms[parent].Text) <= 8 && select[0] == mem[parent].pm[0])
						{
							extra = 1;
						}

						if(terms[select[0]].Type == TermType.Operand)
						{
							// A caret in the middle of an operand splits it into a left part and a
							// right part followed by the operator, with the caret at -1 on the
							// right part. Example: 1234 with the caret at 1 gives 12 and 34.
							if(select[1] != -1 && select[1] < terms[select[0]].Text.Length - 1)
							{
								Term[] tempTerms = new Term[terms.Length + 2];
								int count = 0;

								for (; count < select[0]; count++)
								{
									tempTerms[count] = terms[count];
								}

								tempTerms[count++] = new Term(terms[select[0]].Text.Substring(0, select[1] + 1),
								                              TermType.Operand, 0);

								tempTerms[count++] = new Term(terms[select[0]].Text.Substring(select[1] + 1,
								                              terms[select[0]].Text.Length - (select[1] + 1)),
								                              TermType.Operand, 0);

								tempTerms[count++] = term;

								for (; count < tempTerms.Length; count++)
								{
									tempTerms[count] = terms[count-2];
								}

								select[0]++;
								select[1] = -1;
								terms = tempTerms;
							}
							else if(select[1] == terms[select[0]].Text.Length - 1)
							{
								// With the caret at the end, a new slot, the operator and any
								// bracket follow the operand. The caret moves to the slot at 0
								// unless the operand's text is Functions.Pr.
								Term[] tempTerms = new Term[terms.Length + 2 + extra];
								int count = 0;

								for (; count < select[0]; count++)
								{
									tempTerms[count] = terms[count];
								}

								tempTerms[count++] = terms[select[0]];
								tempTerms[count++] = new Term(newTerm);

								tempTerms[count++] = term;

								if(extra == 1)
								{
									tempTerms[count++] = new Term(Lex.PL, TermType.Bracket, 1);
								}

								for (; count < tempTerms.Length; count++)
								{
									tempTerms[count] = terms[count - 2 - extra];
								}

								if(terms[select[0]].Text != Functions.Pr)
								{
									select[0] += 1;
									select[1] = 0;
								}
								terms = tempTerms;
							}
							else if(select[1] == -1)
							{
								// With the caret at -1, a new slot goes before the operand, which
								// becomes the second operand. The caret index stays the same and
								// now points at the slot.
								Term[] tempTerms = new Term[terms.Length + 2];
								int count = 0;

								for (; count < select[0]; count++)
								{
									tempTerms[count] = terms[count];
								}

								tempTerms[count++] = new Term(newTerm);
								tempTerms[count++] = terms[select[0]];
								tempTerms[count++] = term;

								for (; count < tempTerms.Length; count++)
								{
									tempTerms[count] = terms[count - 2];
								}

								terms = tempTerms;
							}
						}
						else if(terms[select[0]].Type == TermType.Function && mem[select[0]].IsCommonFunction
						        && terms[select[0]].ChildCount == 1 && select[1] < terms[select[0]].Text.Length && select[1] > -1)
						{
							// With the caret on the last name character of a one-argument common
							// function, the name becomes an operand before the argument span, and
							// a Lex.PL bracket and the operator follow. The function term is
							// dropped, the array grows by 2, and the caret goes to the bracket.
							if(select[1] == terms[select[0]].Text.Length - 1)
							{
								int begin = IB(mem[select[0]].pm[0]);
								Term[] tempTerms = new Term[terms.Length + 2];
								int count = 0;

								for (; count < begin; count++)
								{
									tempTerms[count] = terms[count];
								}

								tempTerms[count++] = new Term(terms[select[0]].Text, TermType.Operand, 0);

								int i = begin;
								while(i < select[0])
								{
									tempTerms[count++] = terms[i++];
								}

								int position = count;
								tempTerms[count++] = new Term(Lex.PL, TermType.Bracket, 1);
								tempTerms[count++] = term;

								i = select[0] + 1;
								while(i < terms.Length)
								{
									tempTerms[count++] = terms[i++];
								}

								terms = tempTerms;
								select[0] = position;
								select[1] = 0;
							}
						}
						else if(select[1] == terms[select[0]].Text.Length && terms[select[0]].Type == TermType.Function
						        || select[1] == 0)
						{
							// At caret 0 or at a function's Text.Length, a non-bracket term is
							// first wrapped in a Lex.PL bracket for a backslash entry. The same
							// happens for Lex.Mult or Lex.Div after a term that is not Lex.Define,
							// Lex.Mult, Lex.Div, backslash or a unary unknown_values_true. A slot
							// and the operator then follow, and the caret goes to the slot.
							if(terms[select[0]].Type != TermType.Bracket && select[1] == 0
							   && (term.Text == "\\"
							       || (term.Text == Lex.Mult || term.Text == Lex.Div)
							       && (terms[select[0]].Text != Lex.Define && terms[select[0]].Text != Lex.Mult
							           && terms[select[0]].Text != Lex.Div && terms[select[0]].Text != "\\")
							       && (terms[select[0]].ChildCount != 1
							           || terms[select[0]].Text != menu.MenuNewEntry_unknown_values_true)))
							{
								Term[] tempTerms = new Term[terms.Length + 3];
								int count = 0;

								for (; count <= select[0]; count++)
								{
									tempTerms[count] = terms[count];
								}

								tempTerms[count++] = new Term(Lex.PL, TermType.Bracket, 1);
								select[0] = count;
								tempTerms[count++] = new Term(newTerm);
								tempTerms[count++] = term;

								for (; count < tempTerms.Length; count++)
								{
									tempTerms[count] = terms[count - 3];
								}

								select[1] = 0;
								terms = tempTerms;
							}
							else
							{
								// Otherwise the slot, the operator and any bracket follow the
								// current term, with the caret on the slot at 0.
								Term[] tempTerms = new Term[terms.Length + 2 + extra];
								int count = 0;

								for (; count <= select[0]; count++)
								{
									tempTerms[count] = terms[count];
								}

								select[0] = count;
								tempTerms[count++] = new Term(newTerm);
								tempTerms[count++] = term;

								if(extra == 1)
								{
									tempTerms[count++] = new Term(Lex.PL, TermType.Bracket, 1);
								}

								for (; count < tempTerms.Length; count++)
								{
									tempTerms[count] = terms[count - 2 - extra];
								}

								select[1] = 0;
								terms = tempTerms;
							}
						}
						else if(select[1] == -1)
						{
							// With the caret at -1 on a binary term other than Lex.Define, and an
							// entry other than Greater, Lex.Define or backslash, a slot goes
							// before the term's span and a Lex.PL bracket closes the span before
							// the operator. Otherwise there is no bracket. Either way the caret
							// lands on the new slot at 0.
							if(term.Text != menu.MenuNewEntry_Greater && term.Text != Lex.Define && term.Text != "\\"
							   && terms[select[0]].Text != Lex.Define && terms[select[0]].ChildCount == 2)
							{
								Term[] tempTerms = new Term[terms.Length + 3];
								int count = 0;
								int begin = IB(select[0]);

								for (; count < begin; count++)
								{
									tempTerms[count] = terms[count];
								}

								tempTerms[count++] = new Term(newTerm);

								int i = begin;
								while(i <= select[0])
								{
									tempTerms[count++] = terms[i++];
								}

								tempTerms[count++] = new Term(Lex.PL, TermType.Bracket, 1);
								tempTerms[count++] = term;

								i = select[0] + 1;
								while(i < terms.Length)
								{
									tempTerms[count++] = terms[i++];
								}

								select[0] = begin;
								select[1] = 0;
								terms = tempTerms;
							}
							else
							{
								Term[] tempTerms = new Term[terms.Length + 2];
								int count = 0;
								int begin = IB(select[0]);

								for (; count < begin; count++)
								{
									tempTerms[count] = terms[count];
								}

								tempTerms[count++] = new Term(newTerm);

								int i = begin;
								while(i <= select[0])
								{
									tempTerms[count++] = terms[i++];
								}

								tempTerms[count++] = term;

								i = select[0] + 1;
								while(i < terms.Length)
								{
									tempTerms[count++] = terms[i++];
								}

								select[0] = begin;
								select[1] = 0;
								terms = tempTerms;
							}
						}
					}
				}
			} finally {
				// Runs on every exit from the try block, early returns included. It mirrors the
				// entry shift: for operator text longer than one character, the caret moves back
				// one place unless it ended at -1.
				if(IsOperator(terms[select[0]].Text) || IsNotOperator(terms[select[0]].Text))
				{
					if(terms[select[0]].Text.Length > 1 && select[1] != -1)
					{
						select[1] -= 1;
					}
				}
			}
		}
	}
}
