/*
 * Wraps a native spline library. BSpline3d pins the managed control points (and knots, if given)
 * and passes them to native code, which returns a spline handle. The object then evaluates that
 * handle at a parameter t and releases it on Dispose. BSpline reuses BSpline3d for scalar curves:
 * it stores each value in X, with Y and Z set to zero, and reads X back.
 */
using System;
using System.Runtime.InteropServices;
using System.Linq;

using SharpDX;

namespace SeldaVik.Core.Maths
{
    public class BSpline: IDisposable
    {
        /// <summary>
        /// Owned by this object; Dispose passes through to it, so the native handle is released
        /// only when this wrapper is disposed.
        /// </summary>
        private BSpline3d spline;
    
        public BSpline(float[] controlPoints, float[] knots, int degree, bool loop, bool open)
        {
            if (degree <= 0)
                throw new ArgumentOutOfRangeException("degree", "Muse be greater than 0");

            // Each scalar becomes a point on the X axis, e.g. 2.5 becomes (2.5, 0, 0), so the 3D
            // curve carries only X data.
            Vector3[] cp = controlPoints.Select(p => new Vector3(p, 0.0f, 0.0f)).ToArray();
            spline = new BSpline3d(cp, knots, degree, loop, open);
        }

        public BSpline(float[] controlPoints, int degree, bool loop, bool open)
        {
            if (degree <= 0)
                throw new ArgumentOutOfRangeException("degree", "Muse be greater than 0");

            Vector3[] cp = controlPoints.Select(p => new Vector3(p, 0.0f, 0.0f)).ToArray();
            spline = new BSpline3d(cp, degree, loop, open);
        }

        public float GetPosition(float t)
        {
            // Y and Z are always dropped, since the input points had zero there.
            return spline.GetPosition(t).X;
        }

        public void Dispose()
        {
            spline.Dispose();
        }
    }

    public class BSpline3d : IDisposable
    {
        private static class NativeMethods
        {
            [DllImport("WM5_Export")]
            public static extern IntPtr CreateSpline3f(int numPoints, IntPtr points,
                        int degree, bool loop, bool open);

            [DllImport("WM5_Export")]
            public static extern IntPtr CreateSpline3fWithKnots(int numPoints, IntPtr points,
                        IntPtr knots, int degree, bool loop);

            [DllImport("WM5_Export")]
            public static extern void EvaluateSpline3f(IntPtr splinePtr, float t, out Vector3 result);

            [DllImport("WM5_Export")]
            public static extern void ReleaseSpline3f(IntPtr splinePtr);
        }

        /// <summary>
        /// Handle from the native create call; reset to IntPtr.Zero once released.
        /// </summary>
        private IntPtr splinePtr;

        public unsafe BSpline3d(Vector3[] controlPoints, float[] knots, int degree, bool loop, bool open)
        {
            if (degree <= 0)
                throw new ArgumentOutOfRangeException("degree", "Muse be greater than 0");

            // fixed pins the arrays only for the native call, and an empty array throws
            // IndexOutOfRangeException when element 0 is taken.
            fixed (Vector3* cp = &controlPoints[0])
            fixed (float* pk = &knots[0])
                splinePtr = NativeMethods.CreateSpline3fWithKnots(controlPoints.Length, (IntPtr)cp,
                            (IntPtr)pk, degree, loop);
        }

        /// <summary>
        /// Passes the full array length as the count of control points.
        /// </summary>
        public BSpline3d(Vector3[] controlPoints, int degree, bool loop, bool open) : this(controlPoints, degree, loop, open, controlPoints.Length)
        {
        }

        /// <summary>
        /// The native side is told to read controlPointCount points starting at the pinned first
        /// element.
        /// </summary>
        public unsafe BSpline3d(Vector3[] controlPoints, int degree, bool loop, bool open, int controlPointCount)
        {
            if (degree <= 0)
                throw new ArgumentOutOfRangeException("degree", "Muse be greater than 0");

            fixed (Vector3* cp = &controlPoints[0])
                splinePtr = NativeMethods.CreateSpline3f(controlPointCount, (IntPtr)cp, degree, loop, open);
        }

        public Vector3 GetPosition(float t)
        {
            Vector3 result;
            // The native code writes the curve point at t into result.
            NativeMethods.EvaluateSpline3f(splinePtr, t, out result);
            return result;
        }

        public void Dispose()
        {
            // Clearing the handle after release makes a second Dispose call do nothing.
            if (splinePtr != IntPtr.Zero)
            {
                NativeMethods.ReleaseSpline3f(splinePtr);
                splinePtr = IntPtr.Zero;
            }
        }
    }
}
