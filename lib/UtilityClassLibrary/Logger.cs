using System;
using System.Diagnostics;

namespace UtilityClassLibrary
{
    /// <summary>
    /// Logs caught exceptions; callers carry on after logging.
    /// </summary>
    public class Logger
    {
        public static readonly Logger LOGGER = new Logger();

        /// <summary>
        /// Writes the exception to standard error and to the trace listeners; does not rethrow.
        /// </summary>
        public void HandleException(Exception e)
        {
            Console.Error.WriteLine(e);
            Trace.WriteLine(e.ToString());
        }
    }
}
