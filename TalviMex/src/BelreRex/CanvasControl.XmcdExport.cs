/*
 * Exports the canvas's controls to two formats: a worksheet XML document and an HTML page with
 * images. SaveToXMCD loads a fixed worksheet template and appends one region per control to it.
 * For a math control it rewrites some function tokens, converts the postfix token array to prefix
 * order with PostfixToPrefix, and rebuilds it as nested elements through RecurseFill, which walks
 * the array using the shared currentPos field. PrefixToPostfix and PostfixToPrefix reorder token
 * arrays with a stack of subarrays joined by the two Merge helpers, and Color2String and
 * String2Color convert between ARGB integers and "#rrggbb" text. ExportHTML writes an absolutely
 * positioned page and saves math, plot and picture controls as PNG files in a folder named after
 * the page.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using torronex;
using NuLib;

namespace BelreRex
{
	public partial class CanvasControl : System.Windows.Forms.Control
	{				
		#region ExportXMCD

		/// <summary>
		/// Writes the worksheet to the caller's stream and flushes it, but does not close it.
		/// Controls that cannot be exported are left out and counted. If any were skipped, a
		/// message shows the count and the method returns false, yet the other regions are still
		/// saved to the stream.
		/// </summary>
		public bool SaveToXMCD(Stream stream)
		{
			// Counts controls skipped, either because their type is unsupported or because their
			// math failed to convert.
			int Errors = 0;
			XmlTextWriter writer = new XmlTextWriter(stream, Encoding.UTF8);

			writer.Formatting = Formatting.Indented;
			// The true argument marks the XML declaration as standalone.
			writer.WriteStartDocument(true);
			XmlDocument xmlDoc = new XmlDocument();
			// The template holds the fixed worksheet settings and an empty regions element as the
			// root's last child, which the append at the end of the loop relies on.
			string strNewXml = "<worksheet version=\"3.0.3\" xmlns=\"http://schemas.mathsoft.com/worksheet30\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:ws=\"http://schemas.mathsoft.com/worksheet30\" xmlns:ml=\"http://schemas.mathsoft.com/math30\" xmlns:u=\"http://schemas.mathsoft.com/units10\" xmlns:p=\"http://schemas.mathsoft.com/provenance10\"><settings><presentation><textRendering><textStyles><textStyle name=\"Normal\"><blockAttr margin-left=\"0\" margin-right=\"0\" text-indent=\"inherit\" text-align=\"left\" list-style-type=\"inherit\" tabs=\"inherit\"/><inlineAttr font-family=\"Arial\" font-charset=\"0\" font-size=\"10\" font-weight=\"normal\" font-style=\"normal\" underline=\"false\" line-through=\"false\" vertical-align=\"baseline\"/></textStyle></textStyles></textRendering><mathRendering equation-color=\"#000\"><operators multiplication=\"narrow-dot\" derivative=\"derivative\" literal-subscript=\"large\" definition=\"colon-equal\" global-definition=\"triple-equal\" local-definition=\"left-arrow\" equality=\"bold-equal\" symbolic-evaluation=\"right-arrow\"/><mathStyles><mathStyle name=\"Variables\" font-family=\"Times New Roman\" font-charset=\"0\" font-size=\"10\" font-weight=\"normal\" font-style=\"normal\" underline=\"false\"/><mathStyle name=\"Constants\" font-family=\"Times New Roman\" font-charset=\"0\" font-size=\"10\" font-weight=\"normal\" font-style=\"normal\" underline=\"false\"/><mathStyle name=\"User 1\" font-family=\"Arial\" font-charset=\"0\" font-size=\"10\" font-weight=\"normal\" font-style=\"normal\" underline=\"false\"/><mathStyle name=\"User 2\" font-family=\"Courier New\" font-charset=\"0\" font-size=\"10\" font-weight=\"normal\" font-style=\"normal\" underline=\"false\"/><mathStyle name=\"User 3\" font-family=\"Arial\" font-charset=\"0\" font-size=\"10\" font-weight=\"bold\" font-style=\"normal\" underline=\"false\"/><mathStyle name=\"User 4\" font-family=\"Times New Roman\" font-charset=\"0\" font-size=\"10\" font-weight=\"normal\" font-style=\"italic\" underline=\"false\"/><mathStyle name=\"User 5\" font-family=\"Times New Roman\" font-charset=\"0\" font-size=\"10\" font-weight=\"normal\" font-style=\"normal\" underline=\"false\"/><mathStyle name=\"User 6\" font-family=\"Arial\" font-charset=\"0\" font-size=\"10\" font-weight=\"normal\" font-style=\"normal\" underline=\"false\"/><mathStyle name=\"User 7\" font-family=\"Times New Roman\" font-charset=\"0\" font-size=\"10\" font-weight=\"normal\" font-style=\"normal\" underline=\"false\"/><mathStyle name=\"Math Text Font\" font-family=\"Times New Roman\" font-charset=\"0\" font-size=\"14\" font-weight=\"normal\" font-style=\"normal\" underline=\"false\"/></mathStyles><dimensionNames mass=\"mass\" length=\"length\" time=\"time\" current=\"current\" thermodynamic-temperature=\"temperature\" luminous-intensity=\"luminosity\" amount-of-substance=\"substance\" display=\"false\"/><symbolics derivation-steps-style=\"vertical-insert\" show-comments=\"false\" evaluate-in-place=\"false\"/><results numeric-only=\"true\"><general precision=\"3\" show-trailing-zeros=\"false\" radix=\"dec\" complex-threshold=\"10\" zero-threshold=\"15\" imaginary-value=\"i\" exponential-threshold=\"3\"/><matrix display-style=\"auto\" expand-nested-arrays=\"false\"/><unit format-units=\"true\" simplify-units=\"true\" fractional-unit-exponent=\"false\"/></results></mathRendering><pageModel show-page-frame=\"false\" show-header-frame=\"false\" show-footer-frame=\"false\" header-footer-start-page=\"1\" paper-code=\"9\" orientation=\"portrait\" print-single-page-width=\"false\" page-width=\"595.5\" page-height=\"841.5\"><margins left=\"86.4\" right=\"86.4\" top=\"86.4\" bottom=\"86.4\"/><header use-full-page-width=\"false\"/><footer use-full-page-width=\"false\"/></pageModel><colorModel background-color=\"#fff\" default-highlight-color=\"#ffff80\"/><language math=\"en\" UI=\"en\"/></presentation><calculation><builtInVariables array-origin=\"0\" convergence-tolerance=\"0.001\" constraint-tolerance=\"0.001\" random-seed=\"1\" prn-precision=\"4\" prn-col-width=\"8\"/><calculationBehavior automatic-recalculation=\"true\" matrix-strict-singularity-check=\"true\" optimize-expressions=\"false\" exact-boolean=\"true\" strings-use-origin=\"false\" zero-over-zero=\"0\"><compatibility multiple-assignment=\"MC12\" local-assignment=\"MC12\"/></calculationBehavior><units><currentUnitSystem name=\"si\" customized=\"false\"/></units></calculation><editor view-annotations=\"false\" view-regions=\"false\"><ruler is-visible=\"false\" ruler-unit=\"cm\"/><grid granularity-x=\"6\" granularity-y=\"6\"/></editor><fileFormat image-type=\"none\" image-quality=\"75\" save-numeric-results=\"true\" exclude-large-results=\"false\" save-text-images=\"false\" screen-dpi=\"96\"/><miscellaneous><handbook handbook-region-tag-ub=\"1\" can-delete-original-handbook-regions=\"true\" can-delete-user-regions=\"true\" can-print=\"true\" can-copy=\"true\" can-save=\"true\" file-permission-mask=\"4294967295\"/></miscellaneous></settings><regions></regions></worksheet>";
			xmlDoc.LoadXml(strNewXml);
			int i = 0;
			// id is the region id. It advances with i, but each area reserves the two ids before
			// its own, so ids can skip numbers.
			int id = 1;
			for (; i < controls.Count; i++, id++)
			{
				if(controls[i] is AreaControl)
				{
					// Example: a math control and then an area. The math control gets id 1. For
					// the area, id goes from 2 to 4, its lock ids are 2 and 3, and the next
					// control gets 5.
					id = id + 2;
				}
				bool bgc = false;
				// A control is highlighted only when its background differs from the system window
				// color. The colors are compared as ARGB integers, so named and unnamed colors
				// with the same value count as equal.
				if(controls[i].BackColor.ToArgb() != System.Drawing.SystemColors.Window.ToArgb()) bgc = true;
				XmlElement regionNode = xmlDoc.CreateElement("region", uri1);
				CreateXMLAttribute("region-id", id.ToString(), xmlDoc, regionNode);
				// Canvas coordinates are divided by 1.28 and truncated, and left adds half the
				// grid size before dividing. Width and height are written unscaled.
				CreateXMLAttribute("left", ((int)((controls[i].Location.X + gridSize/2)/1.28)).ToString(), xmlDoc, regionNode);
				// top and align-y add half the control height to the scaled Y. Example: Y 128 and
				// height 20 give 128/1.28 = 100, plus 10, so 110.
				CreateXMLAttribute("top", ((int)(controls[i].Location.Y/1.28) + controls[i].Size.Height/2).ToString(), xmlDoc, regionNode);
				CreateXMLAttribute("width", controls[i].Size.Width.ToString(), xmlDoc, regionNode);
				CreateXMLAttribute("height", controls[i].Size.Height.ToString(), xmlDoc, regionNode);
				CreateXMLAttribute("align-x", ((int)(controls[i].Location.X/1.28)).ToString(), xmlDoc, regionNode);
				CreateXMLAttribute("align-y", ((int)(controls[i].Location.Y/1.28) + controls[i].Size.Height/2).ToString(), xmlDoc, regionNode);
				CreateXMLAttribute("show-border", controls[i].Border.ToString().ToLower(), xmlDoc, regionNode);
				CreateXMLAttribute("show-highlight", bgc.ToString().ToLower(), xmlDoc, regionNode);
				CreateXMLAttribute("is-protected", "true", xmlDoc, regionNode);
				CreateXMLAttribute("z-order", "0", xmlDoc, regionNode);
				// Color2String writes only the RGB part, so the alpha value is dropped.
				CreateXMLAttribute("background-color", bgc==false?"inherit":Color2String(controls[i].BackColor.ToArgb()), xmlDoc, regionNode);
				CreateXMLAttribute("tag", "", xmlDoc, regionNode);
				if (controls[i] is MathControl)
				{
					#region Math support
					try
					{
						XmlElement mathNode = xmlDoc.CreateElement("math", uri1);
						CreateXMLAttribute("optimize", "false", xmlDoc, mathNode);
						// disable-calc is the negation of the control's Evaluate flag, written as
						// lowercase "true" or "false".
						CreateXMLAttribute("disable-calc", (!(controls[i] as MathControl).Evaluate).ToString().ToLower(), xmlDoc, mathNode);
						EquImage[] img = (controls[i] as MathControl).IMG;
						// The array is filled with new EquImage objects, so the Text rewrites
						// below change these elements and not the objects the control holds.
						EquImage[] ei = new EquImage[img.Length];
						int ei_i = ei.Length-1;
						while (ei_i >= 0)
						{
							ei[ei_i] = new EquImage(img[ei_i]);
							--ei_i;
						}
						// Tokens are in postfix order. Scanning from the end reaches each function
						// before its arguments, which sit at lower indexes.
						for (ei_i = ei.Length - 1; ei_i >= 0; --ei_i)
						{
							// Для преобразования стандартных функций
							if(ei[ei_i].Type == EquType.Function)
							{
								// Outside ISO mode, a localized function name is replaced by the
								// entry at the same index in LangSelection.TypeWORLD, and
								// Function.Lg becomes Function.Log. The loop keeps running after a
								// match, so a replaced text is compared again with the later
								// names.
								if(LangSelection.Type_ISO != 1)
								{
									int index =0;
									for(;index < LangSelection.FunctionName.Length;index++)
									{
										if(ei[ei_i].Text == Function.Lg)
										{
											ei[ei_i].Text = Function.Log;
										}
										else if(ei[ei_i].Text == LangSelection.FunctionName[index])
										{
											ei[ei_i].Text = LangSelection.TypeWORLD[index];
										}
									}
								}
								if(ei[ei_i].Text == Function.Gamma)
								{
									// Gamma is written as the Greek capital letter, which
									// RecurseFill then emits as a plain identifier.
									ei[ei_i].Text = "Γ";
								}
								else if(ei[ei_i].Text == Function.Nthroot)
								{
									int cur_p;
									// Localizer returns the argument groups in val. The writes
									// below start at ei_i - cur_p and move forward one slot per
									// token as cur_p is decremented.
									OPZAlg[] val = OPZAlg.Localizer(ei,ei_i, out cur_p);
									// Eсли не совпадает кол-во аргументов, значит кривая функция - ошибка
									if(val.Length != 2)
										continue;
									
									// The argument groups are written back from last to first, so
									// the two arguments swap places in the token array. Example:
									// groups [A] and [B] are written as B, then A.
									for(int val_i = val.Length-1;val_i >= 0;val_i--)
										for(int k=0;k < val[val_i].arr.Length;k++)
										{
											ei[ei_i-cur_p--] = val[val_i].arr[k];
										}
								}
								else if(ei[ei_i].Text == Function.Mat)
								{
									int cur_p;
									OPZAlg[] val = OPZAlg.Localizer(ei,ei_i, out cur_p);
									
									// The last two argument groups hold the row and column counts.
									// Only the element groups before them are rewritten.
									int rows = Convert.ToInt32(val[val.Length-2].arr[0].Text);
									int cols = Convert.ToInt32(val[val.Length-1].arr[0].Text);

									int cur = 0;
									int counter = 1;
									int count = val.Length-2;
									// Rewrites the element groups from row order into column
									// order. cur walks down a column in steps of cols; when it
									// passes the end, it restarts at the next column index,
									// counter. Example with 2 rows and 3 cols (count 6): the
									// groups are written as 0, 3, 1, 4, 2, 5, and the loop ends
									// when counter reaches 4.
									while(cur < count)
									{
										for(int k=0;k < val[cur].arr.Length;k++)
										{
											ei[ei_i-cur_p--] = val[cur].arr[k];
										}
										cur += cols;
										if(cur >= count)
											cur = counter++;
										if(counter > cols)
											break;
									}
								}
							}
						}

						// Вытаскиваем содержимое
						EquImage[] st = PostfixToPrefix(ei);
						// RecurseFill increments the shared currentPos before reading, so it must
						// start at -1 for each region. Passing 1 converts exactly one top-level
						// expression.
						currentPos = -1;
						RecurseFill(st, 1, mathNode, xmlDoc);
						regionNode.AppendChild(mathNode);
					}
					catch(Exception)
					{
						// Any exception during conversion, including NotSupportedException from
						// RecurseFill, drops this region. continue skips the append, but id still
						// advances.
						Errors++;
						continue;
					}
					#endregion
				}
				else if (controls[i] is TextControl)
				{
					#region Text support
					XmlElement textNode = xmlDoc.CreateElement("text", uri1);
					CreateXMLAttribute("use-page-width", "false", xmlDoc, textNode);
					CreateXMLAttribute("push-down", "false", xmlDoc, textNode);
					CreateXMLAttribute("lock-width", "false", xmlDoc, textNode);
					XmlElement pNode = xmlDoc.CreateElement("p", uri1);
					CreateXMLAttribute("style", "Normal", xmlDoc, pNode);
					CreateXMLAttribute("margin-left", "inherit", xmlDoc, pNode);
					CreateXMLAttribute("margin-right", "inherit", xmlDoc, pNode);
					CreateXMLAttribute("text-indent", "inherit", xmlDoc, pNode);
					CreateXMLAttribute("text-align", "inherit", xmlDoc, pNode);
					CreateXMLAttribute("list-style-type", "inherit", xmlDoc, pNode);
					CreateXMLAttribute("tabs", "inherit", xmlDoc, pNode);
					// InnerText escapes markup characters, so the control text is stored as plain
					// character data.
					pNode.InnerText = (controls[i] as TextControl).Text;
					textNode.AppendChild(pNode);
					regionNode.AppendChild(textNode);
					#endregion
				}
				else if (controls[i] is AreaControl)
				{
					#region Area support
					XmlElement areaNode = xmlDoc.CreateElement("area", uri1);
					CreateXMLAttribute("is-collapsed", "true", xmlDoc, areaNode);
					CreateXMLAttribute("name", "", xmlDoc, areaNode);
					CreateXMLAttribute("show-name", "false", xmlDoc, areaNode);
					CreateXMLAttribute("show-border", "true", xmlDoc, areaNode);
					CreateXMLAttribute("show-icon", "false", xmlDoc, areaNode);
					CreateXMLAttribute("show-timestamp", "true", xmlDoc, areaNode);
					CreateXMLAttribute("allow-expand", "false", xmlDoc, areaNode);
					CreateXMLAttribute("is-locked", "false", xmlDoc, areaNode);
					CreateXMLAttribute("timestamp", "", xmlDoc, areaNode);
					// The lock ids point at the two ids reserved just before this area's own id.
					CreateXMLAttribute("top-lock-id", (id-2).ToString(), xmlDoc, areaNode);
					CreateXMLAttribute("bottom-lock-id", (id-1).ToString(), xmlDoc, areaNode);
					regionNode.AppendChild(areaNode);
					#endregion
				}
				else
				{
					// Controls of any other type are counted as errors, and no region is written
					// for them.
					Errors++;
					continue;
				}
				// The XPath selects the last child element of the root, which is the template's
				// regions element. The wildcards match any name, so the template's default
				// namespace needs no prefix mapping.
				xmlDoc.SelectSingleNode("/*/*[last()]").AppendChild(regionNode);
			}
			// The document is written through the indented UTF-8 writer. Flush pushes the buffered
			// text into the stream, which stays open.
			xmlDoc.Save(writer);
			writer.Flush();
			if(Errors > 0)
			{
				// The error text is a format string that receives the error count.
				MessageBox.Show(string.Format(SSException.GetErrorText(Error.Export_Unsupported),Errors.ToString()),LangSelection.FTitle);
				return false;
			}
			else
				return true;
		}
		/// <summary>
		///	Для воссоздания дерева из польской записи
		/// </summary>
		/// <param name="ei">Запись в прямой польской нотации</param>		
		private void RecurseFill(EquImage[] ei, int childrenCount, XmlElement node, XmlDocument doc)
		{
			// Each pass advances currentPos by one, appends an element for that token to node, and
			// lets the recursive calls consume that token's own operands. The loop stops after
			// childrenCount top-level nodes. Callers must pass at least 1, because the count is
			// tested only after a token has been read.
			while (true)
			{
				currentPos++;
				XmlElement returnElement = null;
				if(ei[currentPos].Type == EquType.Operand)
				{
					if(ei[currentPos].Text == "#")
					{
						returnElement = doc.CreateElement("ml:placeholder", uri2);
					}
					else if(ei[currentPos].Text == "i")
					{
						// The imaginary unit is written with value 1 and symbol "i".
						returnElement = doc.CreateElement("ml:imag", uri2);
						CreateXMLAttribute("symbol", "i", doc, returnElement);
						returnElement.InnerText = "1";
					}
					else if(MathMethods.IsNumber(ei[currentPos].Text))
					{
						returnElement = doc.CreateElement("ml:real", uri2);
						// Numbers use the locale separator LangSelection.sep, and replacing it
						// with '.' gives the decimal point written to the file. Example: with sep
						// ',', "3,5" becomes "3.5".
						returnElement.InnerText = ei[currentPos].Text.Replace(LangSelection.sep,'.');
					}
					else
					{
						returnElement = doc.CreateElement("ml:id", uri2);
						CreateXMLAttribute("xml:space", "preserve", doc, returnElement);
						returnElement.InnerText = ei[currentPos].Text;
					}
					node.AppendChild(returnElement);
				}
				else if(ei[currentPos].Type == EquType.Arithmetic)
				{
					if(ei[currentPos].Text == "=")
					{
						// The next prefix subtree fills the eval element, and the subtree after it
						// fills the result element. The expression must therefore come before its
						// result in the token array.
						returnElement = doc.CreateElement("ml:eval", uri2);
						CreateXMLAttribute("placeholderMultiplicationStyle", "default", doc, returnElement);
						node.AppendChild(returnElement);
						RecurseFill(ei, 1, returnElement, doc);
						XmlElement resultNode = doc.CreateElement("result", uri2);
						returnElement.AppendChild(resultNode);
						RecurseFill(ei, 1, resultNode, doc);
					}
					else if(ei[currentPos].Text == "—")
					{
						// Symbolic evaluation follows the same two-subtree order as "=": the
						// expression first, then the symbolic result.
						returnElement = doc.CreateElement("ml:symEval", uri2);
						CreateXMLAttribute("style", "default", doc, returnElement);
						CreateXMLAttribute("hide-keywords", "false", doc, returnElement);
						CreateXMLAttribute("hide-lhs", "false", doc, returnElement);
						node.AppendChild(returnElement);
						RecurseFill(ei, 1, returnElement, doc);
						XmlElement resultNode = doc.CreateElement("ml:symResult", uri2);
						returnElement.AppendChild(resultNode);
						RecurseFill(ei, 1, resultNode, doc);
					}
					else if(ei[currentPos].Text == "←" || ei[currentPos].Text == ":")
					{
						// Both definition signs produce a define element holding the ChildCount
						// subtrees that directly follow in prefix order.
						returnElement = doc.CreateElement("ml:define", uri2);
						node.AppendChild(returnElement);
						RecurseFill(ei, ei[currentPos].ChildCount, returnElement, doc);
					}
					else
					{
						// Other arithmetic tokens become an apply element. Its first child names
						// the operator, and the operand subtrees are appended after it.
						returnElement = doc.CreateElement("ml:apply", uri2);
						if(ei[currentPos].Text == "$")
						{
							returnElement.AppendChild(doc.CreateElement("ml:unknownOp", uri2));
						}
						else if(ei[currentPos].Text == "≡")
						{
							returnElement.AppendChild(doc.CreateElement("ml:equal", uri2));
						}
						else if(ei[currentPos].Text == "<")
						{
							returnElement.AppendChild(doc.CreateElement("ml:lessThan", uri2));
						}
						else if(ei[currentPos].Text == ">")
						{
							returnElement.AppendChild(doc.CreateElement("ml:greaterThan", uri2));
						}
						else if(ei[currentPos].Text == "≤")
						{
							returnElement.AppendChild(doc.CreateElement("ml:lessOrEqual", uri2));
						}
						else if(ei[currentPos].Text == "≥")
						{
							returnElement.AppendChild(doc.CreateElement("ml:greaterOrEqual", uri2));
						}
						else if(ei[currentPos].Text == "≠")
						{
							returnElement.AppendChild(doc.CreateElement("ml:notEqual", uri2));
						}
						else if(ei[currentPos].Text == "~")
						{
							returnElement.AppendChild(doc.CreateElement("ml:not", uri2));
						}
						else if(ei[currentPos].Text == "&")
						{
							returnElement.AppendChild(doc.CreateElement("ml:and", uri2));
						}
						else if(ei[currentPos].Text == "|")
						{
							returnElement.AppendChild(doc.CreateElement("ml:or", uri2));
						}
						else if(ei[currentPos].Text == "¤")
						{
							returnElement.AppendChild(doc.CreateElement("ml:xor", uri2));
						}
						else if(ei[currentPos].Text == "!")
						{
							returnElement.AppendChild(doc.CreateElement("ml:factorial", uri2));
						}
						else if(ei[currentPos].Text == "+")
						{
							returnElement.AppendChild(doc.CreateElement("ml:plus", uri2));
						}
						else if(ei[currentPos].Text == "-")
						{
							// "-" with two operands is subtraction; any other operand count is
							// written as negation.
							returnElement.AppendChild(doc.CreateElement(ei[currentPos].ChildCount==2?"ml:minus":"ml:neg", uri2));
						}
						else if(ei[currentPos].Text == "*")
						{
							returnElement.AppendChild(doc.CreateElement("ml:mult", uri2));
						}
						else if(ei[currentPos].Text == "/")
						{
							returnElement.AppendChild(doc.CreateElement("ml:div", uri2));
						}
						else if(ei[currentPos].Text == "^")
						{
							returnElement.AppendChild(doc.CreateElement("ml:pow", uri2));
						}
						else if(ei[currentPos].Text == "†")
						{
							returnElement.AppendChild(doc.CreateElement("ml:crossProduct", uri2));
						}
						else
						{
							// An unknown operator throws; SaveToXMCD catches the exception and
							// counts the region as an error.
							throw new NotSupportedException();
						}
						node.AppendChild(returnElement);
						RecurseFill(ei, ei[currentPos].ChildCount, returnElement, doc);
					}
				}
				else if(ei[currentPos].Type == EquType.Function)
				{
					if(ei[currentPos].Text == Function.Mat)
					{
						returnElement = doc.CreateElement("ml:matrix", uri2);
						node.AppendChild(returnElement);
						// The first ChildCount-2 subtrees are the elements. The next two tokens
						// are read directly as the rows and cols text by advancing currentPos, so
						// each count must be a single token. Example: a 2×2 matrix has ChildCount
						// 6.
						RecurseFill(ei, ei[currentPos].ChildCount-2, returnElement, doc);
						CreateXMLAttribute("rows", ei[currentPos = currentPos+1].Text, doc, returnElement);
						CreateXMLAttribute("cols", ei[currentPos = currentPos+1].Text, doc, returnElement);
					}
					else if(ei[currentPos].Text == Function.Diff)
					{
						returnElement = doc.CreateElement("ml:apply", uri2);
						XmlElement derParent = doc.CreateElement("ml:derivative", uri2);
						returnElement.AppendChild(derParent);
						XmlElement lambda = doc.CreateElement("ml:lambda", uri2);
						returnElement.AppendChild(lambda);
						XmlElement boundVars = doc.CreateElement("ml:boundVars", uri2);
						lambda.AppendChild(boundVars);
						// boundVars is already in the lambda, so the ChildCount-1 body subtrees
						// are appended after it. The final subtree goes into boundVars, which
						// means the variable comes last in prefix order.
						RecurseFill(ei, ei[currentPos].ChildCount-1, lambda, doc);
						RecurseFill(ei, 1, boundVars, doc);
						node.AppendChild(returnElement);
					}
					else if(ei[currentPos].Text == Function.Range)
					{
						returnElement = doc.CreateElement("ml:range", uri2);
						node.AppendChild(returnElement);
						RecurseFill(ei, ei[currentPos].ChildCount, returnElement, doc);
					}
					else
					{
						// Any other function becomes an apply element. Its first child is a
						// built-in element or an id holding the function name, followed by the
						// ChildCount argument subtrees.
						returnElement = doc.CreateElement("ml:apply", uri2);
						XmlElement newElem = null;
						if(ei[currentPos].Text == Function.Abs)
						{
							newElem = doc.CreateElement("ml:absval", uri2);
						}
						else if(ei[currentPos].Text == Function.Sqrt)
						{
							newElem = doc.CreateElement("ml:sqrt", uri2);
						}
						else if(ei[currentPos].Text == Function.Nthroot)
						{
							newElem = doc.CreateElement("ml:nthRoot", uri2);
						}
						else if(ei[currentPos].Text == Function.Transpose)
						{
							newElem = doc.CreateElement("ml:transpose", uri2);
						}
						else if(ei[currentPos].Text == Function.Det)
						{
							newElem = doc.CreateElement("ml:determinant", uri2);
						}
						else
						{
							newElem = doc.CreateElement("ml:id", uri2);
							CreateXMLAttribute("xml:space", "preserve", doc, newElem);
							newElem.InnerText = ei[currentPos].Text;
						}
						returnElement.AppendChild(newElem);
						node.AppendChild(returnElement);
						RecurseFill(ei, ei[currentPos].ChildCount, returnElement, doc);
					}
				}
				else if(ei[currentPos].Type == EquType.Bracket)
				{
					returnElement = doc.CreateElement("ml:parens", uri2);
					node.AppendChild(returnElement);
					RecurseFill(ei, ei[currentPos].ChildCount, returnElement, doc);
				}
				else
				{
					// Tokens of any other type throw NotSupportedException.
					throw new NotSupportedException();
				}
				if((--childrenCount) == 0)
					break;
			}
		}

		/// <summary>
		/// Joins the amount subarrays just below stack position ind into one array, with a spare
		/// last slot for the operator. It copies from value[ind-1] down to value[ind-amount], which
		/// fits PrefixToPostfix: in a right-to-left scan the first operand is on top of the stack.
		/// Null entries add nothing.
		/// </summary>
		private static EquImage[] MergeManyArrayPostfix(EquImage[][] value, int ind, int amount)
		{
			// Starting at 1 reserves the operator's slot.
			int i_sum = 1;
			int i;
			for(i=1;i<=amount;i++)
			{
				if(value[ind-i] != null)
					i_sum += value[ind-i].Length;
			}
			int k = 0;
			EquImage[] eit = new EquImage[k+i_sum];
			for(i=1;i <=amount;i++)
			{
				if(value[ind-i] != null)
				{
					for(int j=0;j < value[ind-i].Length;j++)
						eit[j+k] = value[ind-i][j];
					k += value[ind-i].Length;
				}
			}
			return eit;
		}
		/// <summary>
		/// Joins subarrays for postfix-to-prefix conversion and reserves slot 0 for the operator,
		/// since k starts at 1. It copies from the deepest entry, value[ind-amount], up to
		/// value[ind-1], because in a left-to-right postfix scan the first operand was pushed
		/// first.
		/// </summary>
		private static EquImage[] MergeManyArrayPrefix(EquImage[][] value, int ind, int amount)
		{
			int i_sum = 0;
			int i;
			for(i=1;i<=amount;i++)
			{
				if(value[ind-i] != null)
					i_sum += value[ind-i].Length;
			}
			int k = 1;
			EquImage[] eit = new EquImage[k+i_sum];
			for(i=amount;i>0;i--)
			{
				if(value[ind-i] != null)
				{
					for(int j=0;j < value[ind-i].Length;j++)
						eit[j+k] = value[ind-i][j];
					k += value[ind-i].Length;
				}
			}
			return eit;
		}

		/// <summary>
		/// Scans the prefix tokens from the end and keeps a stack of finished postfix subarrays in
		/// newStr. An operand pushes a one-token array. An operator, function or bracket pops
		/// ChildCount entries, joins them, puts itself last and pushes the result. Example: [+, a,
		/// b] pushes [b], then [a], and + gives [a, b, +]. A token with ChildCount 0 becomes a
		/// one-token array, and tokens of other types are skipped.
		/// </summary>
		public static EquImage[] PrefixToPostfix(EquImage[] value)
		{
			EquImage[][] newStr = new EquImage[value.Length][];
			int newStr_i = 0;
			for(int i=value.Length-1;i >= 0;i--)
			{
				switch(value[i].Type)
				{
					case EquType.Operand:
						newStr[newStr_i] = new EquImage[1];
						newStr[newStr_i][0] = value[i];
						newStr_i++;
						break;

					case EquType.Arithmetic:
					case EquType.Function:
					case EquType.Bracket: 
						EquImage[] eit = MergeManyArrayPostfix(newStr,newStr_i, value[i].ChildCount);
						eit[eit.Length-1] = value[i];
						newStr_i -= value[i].ChildCount;
						newStr[newStr_i] = eit;
						newStr_i ++;
						break;
				}
			}
			// Returns the top of the stack. With several top-level expressions, this is the
			// leftmost one; empty input throws IndexOutOfRangeException.
			return newStr[newStr_i-1];
		}
		/// <summary>
		/// Mirrors PrefixToPostfix by scanning left to right and putting each operator first.
		/// Example: [a, b, +, c, *] gives [+, a, b] after the +, then [*, +, a, b, c]. Empty input
		/// throws IndexOutOfRangeException, and only the top-of-stack expression is returned.
		/// </summary>
		public static EquImage[] PostfixToPrefix(EquImage[] value)
		{
			EquImage[][] newStr = new EquImage[value.Length][];
			int newStr_i = 0;
			for(int i=0;i < value.Length;i++)
			{
				switch(value[i].Type)
				{
					case EquType.Operand:
						newStr[newStr_i] = new EquImage[1];
						newStr[newStr_i][0] = value[i];
						newStr_i++;
						break;

					case EquType.Arithmetic:
					case EquType.Function:
					case EquType.Bracket: 
						EquImage[] eit = MergeManyArrayPrefix(newStr,newStr_i, value[i].ChildCount);
						eit[0] = value[i];
						newStr_i -= value[i].ChildCount;
						newStr[newStr_i] = eit;
						newStr_i ++;
						break;
				}
			}
			return newStr[newStr_i-1];
		}

		/// <summary>
		/// Converts one hex digit: a–f in either case give 10–15. Any other character goes through
		/// Convert.ToInt16, so a character that is not a digit throws FormatException.
		/// </summary>
		private int s2c(char value)
		{
			switch(value.ToString().ToLower())
			{
				case "a": return 10;
				case "b": return 11;
				case "c": return 12;
				case "d": return 13;
				case "e": return 14;
				case "f": return 15;
			}
			return Convert.ToInt16(value.ToString());
		}
		
		/// <summary>
		/// Parses "#rrggbb", with the '#' optional, into an opaque ARGB integer. Exactly the first
		/// six characters are read, so shorter text throws. Example: "#ff8000" gives R 255, G 128,
		/// B 0.
		/// </summary>
		private int String2Color(string value )
		{
			value = value.TrimStart('#');
			return Color.FromArgb(s2c(value[0])*16 + s2c(value[1]), s2c(value[2])*16 + s2c(value[3]), s2c(value[4])*16 + s2c(value[5])).ToArgb();
		}
		/// <summary>
		/// Formats each RGB byte as two lowercase hex digits and drops alpha. Example: 255, 165, 0
		/// gives "#ffa500".
		/// </summary>
		private string Color2String(int value)
		{
			Color c = Color.FromArgb(value);
			string red = c.R.ToString("x2");
			string green = c.G.ToString("x2");
			string blue = c.B.ToString("x2");
			return "#" +(red=="0"?"00":red)+
				(green=="0"?"00":green)+
				(blue=="0"?"00":blue);
		}
		
		#endregion
		#region ExportHTML
		/// <summary>
		/// Writes an HTML page to fileName and creates a folder beside it for the images,
		/// overwriting an existing file. Any failure is shown in a message instead of being thrown.
		/// The finally block always releases the file and restores the cursor.
		/// </summary>
		public void ExportHTML(string fileName)
		{
			FileStream fileExport = null;
			StreamWriter writer = null;
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				fileExport = File.Open(fileName, FileMode.Create, FileAccess.Write);
				writer = new StreamWriter(fileExport);
				if(fileExport != null)
				{
					string[] rdel = fileName.Split(Path.DirectorySeparatorChar);
					// The base name is the last path part with its final four characters removed,
					// which fits a three-letter extension plus its dot. Example:
					// "C:\out\report.htm" gives "report", and the image folder is the directory
					// part plus "report" and a separator. A name shorter than four characters
					// throws and ends in the catch.
					string files = rdel[rdel.Length - 1].Remove(rdel[rdel.Length - 1].Length - 4, 4);
					string folder = fileName.Remove(fileName.Length - (4 + files.Length), 4 + files.Length) + Path.DirectorySeparatorChar + files + Path.DirectorySeparatorChar;
					Directory.CreateDirectory(folder);
					// The page title is the base name, and LangSelection.FTitle fills the
					// generator meta tags.
					writer.WriteLine("<html><head><title>"+files+"</title><meta http-equiv=\"Content-Type\" " + "content=\"text/html; charset=utf-8\">" + "<meta name=Generator content=\"" + LangSelection.FTitle + "\">" + "<meta name=ProgID content=\"" + LangSelection.FTitle + "\"></head><body>");
					
					// Controls are written from last to first. Later absolutely positioned
					// elements paint over earlier ones, so controls[0] ends up on top. Image files
					// are named by control index, such as "report_3.png", and referenced relative
					// to the page.
					for (int i = (controls.Count - 1); i >= 0; i--)
					{
						string nameout = files + "_" + i.ToString() + ".png";
						string pathImg = folder + nameout;
						if (controls[i] is MathControl)
						{
							controls[i].GetImage().Save(pathImg, System.Drawing.Imaging.ImageFormat.Png);
							// Each element is placed at the control's location plus 4 on both
							// axes.
							writer.WriteLine("<div style=\"position:absolute;left:"+Convert.ToString(controls[i].Location.X + 4) + ";top:" + Convert.ToString(controls[i].Location.Y + 4) + "\">"+"<img src=\"" + files + "/" + nameout + "\" /></div>");
						}
						else if (controls[i] is PlotControl)
						{
							controls[i].GetImage().Save(pathImg, System.Drawing.Imaging.ImageFormat.Png);
							writer.WriteLine("<div style=\"position:absolute;left:" + Convert.ToString(controls[i].Location.X + 4) + ";top:" + Convert.ToString(controls[i].Location.Y + 4) + "\">" + "<img src=\"" + files + "/" + nameout + "\" /></div>");
						}
						else if (controls[i] is PictureControl)
						{
							(controls[i] as PictureControl).ExportImage().Save(pathImg, System.Drawing.Imaging.ImageFormat.Png);
							writer.WriteLine("<div style=\"position:absolute;left:" + Convert.ToString(controls[i].Location.X + 4) + ";top:" + Convert.ToString(controls[i].Location.Y + 4) + "\">" + "<img src=\"" + files + "/" + nameout + "\" /></div>");
						}
						else if (controls[i] is TextControl)
						{
							// Text controls are written as styled text, not images: the size is
							// FontHeight in points and both colors come from Color2String. The
							// text is HTML-encoded first, and only then is each "\r" replaced by a
							// break tag, so the tag itself is not escaped. Controls of other types
							// are not written to the page.
							writer.WriteLine("<div style=\"position:absolute;left:"+Convert.ToString(controls[i].Location.X+4) + ";top:" + Convert.ToString(controls[i].Location.Y + 4) + ";width:" + controls[i].Size.Width + "\">" + "<font face=\"Courier New,Courier,mono\" style=\"font-size:" + controls[i].FontHeight + "pt;background-color:" + Color2String(controls[i].BackColor.ToArgb()) +";font-family:\"Courier New\",Courier,mono;\" " + "color=\"" + Color2String(controls[i].TextColor.ToArgb()) + "\">" + System.Net.WebUtility.HtmlEncode((controls[i] as TextControl).Text).Replace("\r"," <BR>") + "</font></div>");
						}
					}
					writer.WriteLine("</body></html>");
				}
			}
			catch (Exception e)
			{
				// The message joins the text of Error.Export_Failed with the exception's message.
				MessageBox.Show(Error.Export_Failed.ToString() + " " + e.Message);
			}
			finally
			{
				// Flushing before the stream closes moves buffered text into the file. The writer
				// is not disposed, so closing the stream is what releases the file.
				if (writer != null)
				{
					writer.Flush();
				}
				if (fileExport != null)
				{
					fileExport.Close();
				}
				// The cursor is reset even after a failure.
				Cursor.Current = Cursors.Default;
			}
		}

		#endregion
	}
}
