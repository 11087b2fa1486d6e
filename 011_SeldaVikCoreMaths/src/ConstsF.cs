/*
 * Gives single-precision constants for multiples of pi and for converting between radians, degrees
 * and revolutions.
 */
using System;

namespace SeldaVik.Core.Maths
{
    public static class ConstsF
    {
        public const float PI = (float)Math.PI;
        public const float TwoPI = (float)Math.PI * 2.0f;
        public const float InvTwoPI = 1.0f / ((float)Math.PI * 2.0f);
        
        public const float HalfPI = (float)(Math.PI / 2.0f);

        /// <summary>
        /// These are rounded literals rather than values derived from PI; for example, 90 *
        /// 0.0174533 is about 1.5708.
        /// </summary>
        public const float DegreesToRadians = 0.0174533f;
        public const float RadiansToDegrees = 57.2958f;

        public const float RevolutionsToDegrees = 360.0f;
        public const float DegreesToRevolutions = 1.0f / 360.0f;
    }
}
