/*
 * Wraps a Stopwatch so that Start sets the time back to zero and begins again, and
 * GetElapsedTimeMS reads the milliseconds since then.
 */
using System.Diagnostics;

namespace UtilityClassLibrary
{
    /// <summary>
    /// Measures elapsed time in milliseconds.
    /// </summary>
    public class StopWatch
    {
        private Stopwatch watch = new Stopwatch();

        public void Start()
        {
            watch.Restart();
        }

        public long GetElapsedTimeMS()
        {
            return watch.ElapsedMilliseconds;
        }
    }
}
