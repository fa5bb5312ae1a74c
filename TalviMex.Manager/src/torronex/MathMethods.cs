/*
 * IsNumber accepts null, empty, and strings made only of number characters, LangSelection.sep or
 * 'i'. LongNumber writes a double with 99 decimals, then trims trailing zeros and the separator
 * (3.0 gives "3" when sep matches the culture's separator). NumberToString throws SSException for
 * infinities and otherwise rounds to an integer string.
 */
using System;
namespace torronex
{
	public class MathMethods
	{
		public MathMethods()
		{
		}
		static public bool IsNumber( string value )
		{
			if ( value != null )
			{
				for ( int i = 0 ; i < value.Length ; i++ )
				{
					if ( !Char.IsNumber( value[i] ) && value[i] != LangSelection.sep && value[i] != 'i' )
					{
						return false;
					}
				}
			}
			return true;
		}
		static public string LongNumber( string D )
		{
			return LongNumber( Convert.ToDouble( D ) );
		}
		static public string LongNumber( double D )
		{
			string result = D.ToString("f99").TrimEnd('0').TrimEnd(LangSelection.sep);
			return result;
		}
		
		static public string NumberToString( double value )
		{
			if ( double.IsInfinity( value ) )
			{
				if ( value > 0 )
					throw new SSException( Error.ResultIsAboveMaxAllowedPositiveNumber );
				else
					throw new SSException( Error.ResultIsBelowMinAllowedNegativeNumber );
			}
			string result = value.ToString("f0");
			return result;
		}
	}
}
