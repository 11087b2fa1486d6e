using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.Flex.Interop
{
    #region Initialization

    /// <summary>
    /// Passed by ref to NvFlexInit, so the field order and the field types have to match the native
    /// init descriptor.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FlexInitDescription
    {
        public int DeviceIndex;                                                   // index of the device to run Flex on
        public bool EnableExtensions;                                             // enables/disables certain extensions (e.g.: Tri-Mesh, Particle-Normal, Distance Field, etc...)

        public IntPtr RenderDevice;                                               // the D3D device used for rendering
        public IntPtr RenderContext;                                              // the D3D device context

        public IntPtr ComputeContext;                                             // the context used for Flex computations (extensions only, particles, cloth, etc)
        /// <summary>
        /// When true, Flex work is recorded on RenderContext, so no other thread may touch that
        /// context during a solver update.
        /// </summary>
        public bool RunOnRenderContext;                                           // whether to run Flex on context (if using external context).  
                                                                                  // If so, the context must NOT be simultaneously updated from another thread.

        public ComputeType ComputeType;

        /// <summary>
        /// A D3D11 preset. DeviceIndex -1 and zero device and context pointers leave the choice of
        /// device and context to the library.
        /// </summary>
        public static FlexInitDescription Direct3D11 => new FlexInitDescription
        {
            ComputeType = ComputeType.D3D11,
            DeviceIndex = -1,
            EnableExtensions = true,
            RenderContext = IntPtr.Zero,
            RenderDevice = IntPtr.Zero,
            ComputeContext = IntPtr.Zero,
            RunOnRenderContext = true
        };
    }
    #endregion
}
