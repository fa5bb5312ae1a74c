/*
 * Exception tagged with an Error code: its message is LanguageErrors at the code's integer value,
 * empty for NoError, and GetErrorId reports any other exception type as CriticalError.
 */
using System;
namespace torronex
{
	public class SSException : System.Exception
	{
		public Error ErrorId;
		public SSException(Error ErrorId) : this(ErrorId, null)
		{
		}
		public SSException(Error ErrorId, Exception InnerException) : this(ErrorId,InnerException,GetErrorText(ErrorId))
		{
		}
		public SSException(Error ErrorId, Exception InnerException, string Message) : base(Message, InnerException)
		{
			this.ErrorId = ErrorId;
		}
		static public string GetErrorText( Error inc )
		{
			return inc == Error.NoError ? 
				string.Empty : 
				LangSelection.LanguageErrors[(int)inc];
		}
		static public Error GetErrorId( Exception e )
		{
			return e is SSException ? ((SSException)e).ErrorId : Error.CriticalError;
		}
	}	
}
