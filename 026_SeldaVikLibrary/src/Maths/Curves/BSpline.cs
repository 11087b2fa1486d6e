/*
 * Evaluates one-dimensional and 3d BSplines and BSpline patches, and builds them from control
 * points, knots, degree and loop/open flags. The evaluate functions return a zero value for a null
 * curve instead of failing. The stateful factories keep the last spline they made, dispose it at
 * the start of every call and then try to build a new one. As a result, each factory owns at most
 * one live spline, and a spline it returned earlier is disposed by its next call. The static patch
 * factories get the same effect by reading and disposing the patch already in output slot 0, and
 * any constructor exception is swallowed, leaving a null result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Maths;
using SeldaVik.Core.Collections;

using SharpDX;

namespace SeldaVik.Library.Maths.Curves
{
    /// <summary>
    /// Functions for BSplines
    /// </summary>
    [FunctionLibrary("BSpline")]
    public static class BSplines
    {
        [Metadata("flt.library.maths.bspline3d.evaluate", "EvaluateBSpline", "3d", Author="Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        [ClosedDelegate("flt.library.maths.bspline3d.evaluate.closed")]
        [ReduceAttribute("flt.library.maths.bspline3d.evaluate.reduce", MainParameterOrder.Head)]
        public static Vector3 EvaluateBSpline(BSpline3d input, [Name("t")]float t)
        {
            // A null curve, such as one left by a failed factory call, yields the zero vector
            // instead of an exception.
            if (input != null)
            {
                return input.GetPosition(t);
            }

            return new Vector3();
        }

        [Metadata("flt.library.maths.bspline.evaluate", "EvaluateBSpline", "Value", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        [ClosedDelegate("flt.library.maths.bspline.evaluate.closed")]
        [ReduceAttribute("flt.library.maths.bspline.evaluate.reduce", MainParameterOrder.Head)]
        public static float EvaluateBSpline(BSpline input, [Name("t")]float t)
        {
            // Follows the same null rule as the 3d overload, with 0 as the fallback value.
            if (input != null)
            {
                return input.GetPosition(t);
            }

            return 0.0f;
        }
    }

    /// <summary>
    /// BSpline Line Factories
    /// </summary>
    [Stateful]
    public class BSpline3dFactories
    {
        /// <summary>
        /// Holds the spline returned by the last call of any of the four factory methods; the next
        /// call of any of them disposes it and replaces it.
        /// </summary>
        private BSpline3d currentSpline;

        /// <summary>
        /// Returns a one time instance of BSpline3d (The output is an object).
        /// </summary>
        [Metadata("flt.library.maths.bspline3d.createuniform", "BSpline", "3d", SubCategory="Uniform", Author="Seldavik")]
        [Operator(false)]
        [FlowControl("Apply", true)]
        public BSpline3d CreateUniform(IReadOnlyList<Vector3> controlPoints, int degree = 2, bool loop = false, bool open = false)
        {
            // Disposing first means the old spline is gone even when the new one cannot be built,
            // so the caller then gets null rather than the previous curve.
            if (currentSpline != null)
            {
                currentSpline.Dispose();
                currentSpline = null;
            }

            try
            {
                // A null controlPoints list makes ToArray throw inside this try, so that case also
                // ends in a null result.
                currentSpline = new BSpline3d(controlPoints.ToArray(), degree, loop, open);
            }
            catch { }

            return currentSpline;
        }

        /// <summary>
        /// Returns a one time instance of BSpline3d (The output is an object).
        /// </summary>
        [Metadata("flt.library.maths.bspline3d.createnonuniform", "BSpline", "3d", SubCategory="NonUniform", Author="Seldavik")]
        [Operator(false)]
        [FlowControl("Apply", true)]
        public BSpline3d CreateNonUniform(IReadOnlyList<Vector3> controlPoints, IReadOnlyList<float> knotPoitions, int degree = 2, bool loop = false, bool open = false)
        {
            if (currentSpline != null)
            {
                currentSpline.Dispose();
                currentSpline = null;
            }

            // Non-uniform input needs one knot per control point here. A null list or a count
            // mismatch skips construction and returns null, with the old spline already disposed.
            // Example: 4 points and 5 knots give null.
            if (controlPoints != null && knotPoitions != null && controlPoints.Count == knotPoitions.Count)
            {
                try
                {
                    currentSpline = new BSpline3d(controlPoints.ToArray(), knotPoitions.ToArray(), degree, loop, open);
                }
                catch { }
            }

            return currentSpline;
        }

        /// <summary>
        /// Returns a one time instance of BSpline3d (The output is as spread).
        /// </summary>
        [Metadata("flt.library.maths.bspline3d.createnuniform.spreads", "BSpline", "3d", SubCategory = "Uniform", Author = "Seldavik")]
        [CollectionOperator]
        public void CreateUniformSpreads(ISpreadReader<Vector3> controlPoints, ISpreadWriter<BSpline3d> output, [Default(2)] ISpreadReader<int> degree, ISpreadReader<bool> loop, ISpreadReader<bool> open)
        {
            // Only one spline is produced, however many slices the inputs have.
            output.SliceCount = 1;

            if (currentSpline != null)
            {
                currentSpline.Dispose();
                currentSpline = null;
            }

            try
            {
                // Only slice 0 of degree, loop and open is read, while the whole control-point
                // buffer feeds the single spline.
                currentSpline = new BSpline3d(controlPoints.Buffer, degree[0], loop[0], open[0]);
            }
            catch { }

            // Written even when construction failed, so slot 0 then holds null rather than the
            // disposed spline.
            output[0] = currentSpline;
        }

        /// <summary>
        /// Returns a one time instance of BSpline3d (The output is as spread).
        /// </summary>
        [Metadata("flt.library.maths.bspline3d.createnonnuniform.spreads", "BSpline", "3d", SubCategory ="NonUniform", Author = "Seldavik")]
        [CollectionOperator]
        public void CreateNonUniformSpreads(ISpreadReader<Vector3> controlPoints, ISpreadReader<float> knots, ISpreadWriter<BSpline3d> output, [Default(2)] ISpreadReader<int> degree, ISpreadReader<bool> loop, ISpreadReader<bool> open)
        {
            output.SliceCount = 1;

            if (currentSpline != null)
            {
                currentSpline.Dispose();
                currentSpline = null;
            }

            try
            {
                // Unlike CreateNonUniform, this makes no count check, so a mismatch between
                // control points and knots is left to the constructor, and any exception there
                // ends in null.
                currentSpline = new BSpline3d(controlPoints.Buffer, knots.Buffer, degree[0], loop[0], open[0]);
            }
            catch { }

            output[0] = currentSpline;
        }
    }

    /// <summary>
    /// BSpline factories
    /// </summary>
    [Stateful]
    public class BSplineFactories
    {
        /// <summary>
        /// Follows the same ownership rule as in BSpline3dFactories: it holds the last built
        /// spline, which the next call of either method disposes.
        /// </summary>
        private BSpline currentSpline;

        /// <summary>
        /// Returns a one time instance of BSpline (The output is an object).
        /// </summary>
        [Metadata("flt.library.maths.bspline.createuniform", "BSpline", "Value", SubCategory="Uniform", Author="Seldavik")]
        [Operator(false)]
        [FlowControl("Apply", true)]
        public BSpline CreateUniform(IReadOnlyList<float> controlPoints, int degree = 2, bool loop = false, bool open = false)
        {
            if (currentSpline != null)
            {
                currentSpline.Dispose();
                currentSpline = null;
            }

            try
            {
                // A null controlPoints list throws in ToArray inside the try and so yields null.
                currentSpline = new BSpline(controlPoints.ToArray(), degree, loop, open);
            }
            catch { }

            return currentSpline;
        }

        /// <summary>
        /// Returns a one time instance of BSpline (The output is an object).
        /// </summary>
        [Metadata("flt.library.maths.bspline.createnonuniform", "BSpline", "Value", SubCategory="NonUniform", Author="Seldavik")]
        [Operator(false)]
        [FlowControl("Apply", true)]
        public BSpline CreateNonUniform(IReadOnlyList<float> controlPoints, IReadOnlyList<float> knotPoitions, int degree = 2, bool loop = false, bool open = false)
        {
            if (currentSpline != null)
            {
                currentSpline.Dispose();
                currentSpline = null;
            }

            // Requires non-null lists of equal length, as in the 3d factory; otherwise the result
            // is null.
            if (controlPoints != null && knotPoitions != null && controlPoints.Count == knotPoitions.Count)
            { 
                try
                {
                    currentSpline = new BSpline(controlPoints.ToArray(), knotPoitions.ToArray(), degree, loop, open);
                }
                catch { }
            }

            return currentSpline;
        }
    }

    /// <summary>
    /// BSplinePatch factories
    /// </summary>
    [FunctionLibrary("")]
    public static class BSplinePatchFactories
    {
        /// <summary>
        /// Returns a one time instance of BSplinePatch (The output is as spread).
        /// </summary>
        [Metadata("flt.library.maths.bsplinepatch.createnuniform.spreads", "BSplinePatch", "3d", SubCategory = "Uniform", Author = "Seldavik")]
        [CollectionOperator]
        public static void CreateUniformSpreads(ISpreadReader<Vector3> controlPoints, ISpreadWriter<BSplinePatch> output, [Default(2)] ISpreadReader<int> resolutionU, [Default(2)] ISpreadReader<int> resolutionV, [Default(2)] ISpreadReader<int> DegreeU, [Default(2)] ISpreadReader<int> DegreeV, ISpreadReader<bool> loop, ISpreadReader<bool> open)
        {
            // Slot 0 is read after resizing because it carries the patch made by the previous
            // call; this static class keeps no field of its own.
            output.SliceCount = 1;
            BSplinePatch o = output[0];

            if (o != null)
            {
                // The previous patch is disposed before the new one is built, so a failed build
                // leaves null in slot 0 rather than a disposed patch.
                o.Dispose();
                o = null;
            }

            try
            {
                // Only slice 0 of the resolutions, degrees and flags is used, and the constructor
                // takes resolutionU before resolutionV.
                o = new BSplinePatch(resolutionU[0], resolutionV[0], controlPoints.Buffer, DegreeU[0], DegreeV[0], loop[0], open[0]);
            }
            catch { }

            output[0] = o;
        }

        /// <summary>
        /// Returns a one time instance of BSplinePatch (The output is as spread).
        /// </summary>
        [Metadata("flt.library.maths.bsplinepatch.createnonnuniform.spreads", "BSplinePatch", "3d", SubCategory = "NonUniform", Author = "Seldavik")]
        [CollectionOperator]
        public static void CreateNonUniformSpreads(ISpreadReader<Vector3> controlPoints, ISpreadReader<float> knotsU, ISpreadReader<float>knotsV, [Default(2)] ISpreadReader<int> resolutionU, [Default(2)] ISpreadReader<int> resolutionV, [Default(2)] ISpreadReader<int> DegreeU, [Default(2)] ISpreadReader<int> DegreeV, ISpreadWriter<BSplinePatch> output, ISpreadReader<bool> loop)
        {
            output.SliceCount = 1;

            BSplinePatch o = output[0];

            if (o != null)
            {
                o.Dispose();
                o = null;
            }

            try
            {
                // This overload has no open flag; the constructor gets the full U and V knot
                // buffers together with slice 0 of every scalar input.
                o = new BSplinePatch(resolutionU[0], resolutionV[0], controlPoints.Buffer, knotsU.Buffer, knotsV.Buffer, DegreeU[0], DegreeV[0], loop[0]);
            }
            catch { }

            output[0] = o;
        }
    }

    /// <summary>
    /// BSplinePatch functions
    /// </summary>
    [FunctionLibrary("BSpline")]
    public static class BSplinePatchFunctions
    {
        [Metadata("flt.library.maths.bsplinepatch.evaluate", "EvaluateBSplinePatch", "3d", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        [ClosedDelegate("flt.library.maths.bsplinepatch.evaluate.closed")]
        [ReduceAttribute("flt.library.maths.bsplinepatch.evaluate.reduce", MainParameterOrder.Head)]
        public static Vector3 EvaluateBSplinePatch(BSplinePatch input, float u, float v)
        {
            // A null patch yields the zero vector instead of an exception.
            if (input != null)
            {
                return input.GetPosition(u, v);
            }

            return new Vector3();
        }

        [Metadata("flt.library.maths.bsplinepatch.evaluate.vector", "EvaluateBSplinePatch", "3d", SubCategory="Vector", Author = "Seldavik")]
        [Slicewise(false)]
        [Operator(false)]
        [ClosedDelegate("flt.library.maths.bsplinepatch.evaluate.vector.closed")]
        [ReduceAttribute("flt.library.maths.bsplinepatch.evaluate.vector.reduce", MainParameterOrder.Head)]
        public static Vector3 EvaluateBSplinePatch(BSplinePatch input, Vector2 uv)
        {
            if (input != null)
            {
                // uv.X is passed as u and uv.Y as v, so this gives the same result as the (u, v)
                // overload.
                return input.GetPosition(uv.X, uv.Y);
            }

            return new Vector3();
        }
    }
}
