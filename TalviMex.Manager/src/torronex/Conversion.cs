using System;
using System.Collections;
namespace torronex
{
	/// <summary>
	/// Base for the infix-to-postfix pass; subclasses decide in the Push methods how tokens move
	/// through stack, stk and result.
	/// </summary>
	public class Conversion
	{
		protected Stack stk;
		protected Stack result;
		protected Stack stack;
		protected int prior;
		public Conversion()
		{
		}
		protected virtual void PushFromStack()
		{
		}
		protected virtual void PushOperand( ref string value )
		{
		}
		protected virtual void PushOperator( ref string value, int child )
		{
		}
		protected virtual void PushFunction( ref string value )
		{
		}
		protected virtual void PushBracket( ref string value )
		{
		}
		/// <summary>
		/// The function-argument separator and all brackets rank 0, so they pop everything until a
		/// bracket is reached; names and operands fall through to 12.
		/// </summary>
		public static int Priority( string value )
		{
			if ( value == LangSelection.fun.ToString() )
				{return 0;}
			switch ( value )
			{
				case "(": case "{": case ")": case "}":
					return 0;
				case "=": case "—":
					return 1;
				case "≡": case "≠": case "←": case ":":
					return 5;
				case "|": case "¤": case "&": case "<": case ">": case "≤": case "≥":
					return 6;
				case "%": case "±":	case "$": case "+": case "-":
					return 7;
				case "*": case "†":
					return 8;
				case "/":
					return 9;
				case "^":
					return 10;
				case "~": case "!":
					return 11;
			}
			return 12;
		}
		public static bool IsParam( ref char value )
		{
			// Code 176 is the degree sign, so it counts as part of an operand just like letters,
			// digits and the decimal separator.
			return Char.IsLetterOrDigit( value ) || value == LangSelection.sep || value == 176;
		}
		// преобразует строку в обратную польскую запись
		protected Stack ToPostfix( ref string value )
		{
			// якщо рядок пустий, тобто був комент.
			if ( value == "" )
				{ value = "#";}
			// обнуляем приоритет
			prior = 0;
			// создаем стэк: в него будут помещаться операторы
			stack = new Stack();
			// вспомогательный стэк: внем хранятся ф-и
			// каждый элемент этого стека указывает количество операндов для данной ф-и
			stk = new Stack();
			// строка результата
			// операнды в это строку попадут сразу
			// а операторы пройдя через стэк
			result = new Stack();
			// предыдущий элемент
			string prev = " ";
			// текущий элемент
			string cur = " ";
			// символ, котоый смотрим в строке value
			char ch = value[0];
			// bl1 - текущий оператор унарный (без левого операнда)
			// bl2 - предыдущий символ был частью операнда
			bool bl1 = false, bl2 = false;
			// является ли текущий элемент операнд (или параметр)
			bool isParam = IsParam( ref ch );
			// элемент для котроого необходимо определить приоритет
			int pr;
			// указатель на текущей элемент в строке
			int i = 0;
			// предыдущий приоритет
			int prevPr = 0;
			// номер первого символа для радзбора: для b1c номер и символа равен 3
			int inc = 0;
			// общее количество символов строки
			int cnt = value.Length;
			while ( i < cnt )
			{
				// был ли предыдущий операнд?
				bool isPrevParam = isParam;
				if ( !isPrevParam )
					{cur = ch.ToString();}
				// Looks one character ahead; a space marks the end of the string, because it is
				// not part of an operand.
				if ( cnt-1 > i )
					{ch = value[i+1];}
				else	// нет!
					{ch = ' ';}
				isParam = IsParam( ref ch );
				if ( isPrevParam )
				{
					// When the previous character was not an operand, an operand starts here, so
					// inc records where it begins.
					if ( isPrevParam != bl2 )
						{inc = i;}
					if ( isParam )
					{
						// операнд продолжается следующим символом
						i++;
						bl2 = isPrevParam;
						continue;
					}
					// The operand ends here; for "b1c" starting at 3, inc is 3 and cur becomes the
					// three characters from there.
					cur = value.Substring( inc, i-inc+1 );
				}
				pr = Priority( cur );
				// разбираем случай, когда это или ( или { или ),} или "начало функции"
				// работа с функцией начинается, когда мы встречаем максимальный приоритет
				// нуль, потом при четном приоритете к-во аргументов увеличивается на 1
				// при нечетном работаем с кол-ом
				if ( pr == 0 )
				{
					// ( or {
					if ( cur == "(" || cur == "{" )
					{
						PushBracket( ref cur );
						prior = Priority( cur );
					}
					// ) or }
					else if ( cur == ")" || cur == "}" )
					{
						// Operators above priority 1 are popped first, then one more pop removes
						// the opening bracket.
						while ( prior > 1 )
						{
							PushFromStack();
						}
						// add last bracket
						PushFromStack();
					}
					// increment the number of function arguments
					else if ( cur == LangSelection.fun.ToString() )
					{
						// Each separator adds one to the argument count of the innermost open
						// function.
						stk.Push( (int)stk.Pop()+1 );
						while ( prior > 0 )
						{
							PushFromStack();
						}
					}
				}
				// оператор
				else if ( pr < 12 )
				{
					// оператор унарный (без левого операнда), если он первый,
					// стоит после открывающей скобки или разделителя аргументов,
					// или после другого оператора (кроме факториала)
					bl1 = ( i == 0 || ( prevPr == 0 && prev != "}" && prev != ")" ) )
						|| ( prevPr > 0 && prevPr < 12 && prev != "!" );
					// для бинарного оператора
					if ( !bl1 )
					{
						// пока приоритет верхнего оператора в стэке >= приоритета текущего
						// верхний оператор помещается в результирующую строку
						while ( prior >= pr )
						{
							PushFromStack();
						}
					}
					// 1 - один операнд (унарный оператор или факториал), 2 - два операнда
					PushOperator( ref cur, bl1 || cur == "!" ? 1 : 2 );
					prior = Priority( cur );
				}
				// фунция встречается в коде, как f(x,y,z)
				// приоритет равен максимальному (если это действительно функция), равному 12
				else if ( ch == '(' || ch == '{' )
				{
					// The lookahead bracket is changed to "{" so a function call's parentheses are
					// handled as a function bracket.
					ch = '{';
					// заранее сделаем place for function: add a 1 in stk Stack
					stk.Push( 1 );	
					while ( prior >= pr )
					{
						// проталкиваем оператор с бульшим (или равным приоритетом через сиситему)
						PushFromStack();
					}
					// отправляем функцию в стэк
					PushFunction( ref cur );
					prior = Priority( cur );
				}
				// сложна функция или переменная (то же самое) переносится в результирующую строку
				else
				{
					PushOperand( ref cur );
				}
				prevPr = pr;
				prev = cur;
				i++;
				bl2 = isPrevParam;
			}
			// в случае окончания строки идет вывод из стэка в результат
			while ( stack.Count > 0 )
			{
				PushFromStack();
			}
			return result;
		}
	}
}
