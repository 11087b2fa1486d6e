/*
 * Carry solver-level values across the native boundary. FlexSolver wraps a solver handle, and
 * NvFlexRegisterSolverCallback passes and returns FlexSolverCallback by value. FlexTimers receives
 * per-stage timings through NvFlexGetTimers. None of these types release anything themselves.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.Flex.Interop
{
    #region Solver Types

    public struct FlexSolver
    {
        public System.IntPtr Handle;
    }

    public struct FlexSolverCallback
    {
        /// <summary>
        /// mUserData shall point to a valid, for simplicity, pinned buffer.
        /// </summary>
        public System.IntPtr mUserData;
        /// <summary>
        /// pPtr is the outcome of Marshal.GetFunctionPointerForDelegate method, which points to a native function call.
        /// </summary>
        public System.IntPtr pPtr;
    }

    /// <summary>
    /// The 23 floats, 92 bytes, are read in declaration order, so fields must not be reordered or
    /// retyped; the pointer given to NvFlexGetTimers must reach at least this much memory.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FlexTimers
    {
        public float mPredict;
        public float mCreateCellIndices;
        public float mSortCellIndices;
        public float mCreateGrid;
        public float mReorder;
        public float mCollideParticles;
        public float mCollideShapes;
        public float mCollideTriangles;
        public float mCollideFields;
        public float mCalculateDensity;
        public float mSolveDensities;
        public float mSolveVelocities;
        public float mSolveShapes;
        public float mSolveSprings;
        public float mSolveContacts;
        public float mSolveInflatables;
        public float mCalculateAnisotropy;
        public float mUpdateDiffuse;
        public float mUpdateTriangles;
        public float mUpdateNormals;
        public float mFinalize;
        public float mUpdateBounds;
        public float mTotal;
    };
    #endregion
}
