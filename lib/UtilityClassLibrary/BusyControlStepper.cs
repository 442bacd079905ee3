using System;

namespace UtilityClassLibrary
{
    /// <summary>
    /// Spreads a progress range over a number of steps: index i of steps maps to
    /// start + i * (end - start) / steps, capped at end.
    /// </summary>
    public class BusyControlStepper
    {
        private float start;
        private float end;
        private float stepSize;
        private float current;
        private float pending;

        public BusyControlStepper(float start, float end, float steps)
        {
            this.start = start;
            this.end = end;
            stepSize = (end - start) / Math.Max(steps, 1.0f);
            current = start;
            pending = start;
        }

        /// <summary>
        /// True when the index has reached a step beyond the last percentage returned.
        /// </summary>
        public bool ShouldMoveToNextStep(int index)
        {
            pending = Math.Min(end, start + index * stepSize);
            return pending > current;
        }

        /// <summary>
        /// Moves to the step of the index last checked, or one step on if that is not ahead, and
        /// returns the new percentage.
        /// </summary>
        public float MoveToNextStep()
        {
            current = Math.Min(end, Math.Max(pending, current + stepSize));
            return current;
        }
    }
}
