using System.Diagnostics;

namespace UtilityClassLibrary
{
    /// <summary>
    /// Writes debug messages to the trace listeners.
    /// </summary>
    public static class QPDebug
    {
        public static void WriteLine(string message)
        {
            Trace.WriteLine(message);
        }

        public static void WriteLine(string format, params object[] args)
        {
            Trace.WriteLine(StringUtils.GetFormatted(format, args));
        }
    }
}
