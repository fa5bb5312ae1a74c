/*
 * Callback signature for evaluation tracing; Store.TraceData raises it with the message and the
 * Store itself.
 */
using System;
using System.Drawing.Imaging;
using TalviMex.Manager;

namespace TalviMex.Math
{
    public delegate void TraceEvaluationData(string message, Store store);
}
