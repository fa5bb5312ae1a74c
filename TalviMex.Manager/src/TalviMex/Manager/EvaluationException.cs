using System;

namespace TalviMex.Manager
{
    /// <summary>
    /// An error of evaluation, identified by its Errors value; its text comes from the language's error table.
    /// </summary>
    public class EvaluationException : Exception
    {
        public Errors ErrorId;

        public EvaluationException(Errors errorId) : this(errorId, null) { }

        public EvaluationException(Errors errorId, Exception innerException) : this(errorId, innerException, GetErrorText(errorId)) { }

        public EvaluationException(Errors errorId, Exception innerException, string message) : base(message, innerException)
        {
            ErrorId = errorId;
        }

        public static string GetErrorText(Errors errorId)
        {
            return errorId == Errors.NoError ? string.Empty : GlobalParams.StringsErrors[(int)errorId];
        }

        public static Errors GetErrorId(Exception e)
        {
            return e is EvaluationException ? ((EvaluationException)e).ErrorId : Errors.CriticalError;
        }
    }
}
