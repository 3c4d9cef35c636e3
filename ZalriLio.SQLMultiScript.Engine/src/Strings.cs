namespace ZalriLio.SQLMultiScript.Engine
{
    /// <summary>
    /// The application name the engine gives its connections, and the messages it stores with
    /// the results.
    /// </summary>
    public static class Strings
    {
        /// <summary>
        /// The name under which this tool's sessions show in the server's list of connections.
        /// </summary>
        public static string GetApplicationName()
        {
            return "SQL Multi Script";
        }

        public static string TooManyColumns()
        {
            return "The result set has more columns than can be stored, so its rows were not kept.";
        }

        public static string TooManyResultSets()
        {
            return "The script returned more than 100 result sets; only the first 100 were kept.";
        }

        public static string ConnectionLost()
        {
            return "The connection to the database was lost; the rest of the script was not run.";
        }
    }
}
