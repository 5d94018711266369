using System;

namespace Tools
{
    public static class Easing
    {
        /// <summary>
        /// Circular ease-in-out from _start to _end; _value is the progress, 0..1.
        /// </summary>
        public static float easeInOutCirc(float _start, float _end, float _value)
        {
            float t = _value * 2f;
            float change = _end - _start;
            if (t < 1f)
            {
                return -change / 2f * ((float)Math.Sqrt(1f - t * t) - 1f) + _start;
            }
            t -= 2f;
            return change / 2f * ((float)Math.Sqrt(1f - t * t) + 1f) + _start;
        }
    }
}
