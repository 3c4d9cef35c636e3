using System;

namespace ZalriLio.SQLMultiScript.Engine
{
    /// <summary>
    /// Thrown by ScriptBatchSplitter when a script cannot be split into batches.
    /// </summary>
    public class ScriptBatchSplittingException : Exception
    {
        public ScriptBatchSplittingException(string message)
            : base(message)
        {
        }
    }
}
