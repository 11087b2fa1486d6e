/*
 * Binds the native Flex library through P/Invoke and adds a few managed helpers. Handles flow
 * outward from NvFlexInit. The library pointer it returns converts to and from FlexLibrary
 * implicitly, and it is the first argument for creating solvers, buffers, triangle meshes, convex
 * meshes and distance fields. Each solver pointer from NvFlexCreateSolver is then the first
 * argument for setting and reading particle, shape, rigid and parameter data, and for
 * NvFlexUpdateSolver. Bulk data never crosses as managed arrays; it moves through native buffer
 * handles and raw pointers, so callers own pinning and sizing. The phase helpers run purely in
 * managed code.
 */
using SharpDX;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11.Flex.Interop
{
    /// <summary>
    /// Holds the library handle; the two implicit conversions let the pointer from NvFlexInit be
    /// stored typed and passed back to any import that takes an IntPtr library.
    /// </summary>
    public struct FlexLibrary
    {
        public System.IntPtr Handle;

        public static implicit operator System.IntPtr(FlexLibrary library)
        {
            return library.Handle;
        }

        /// <summary>
        /// No check is made, so IntPtr.Zero yields a FlexLibrary whose Handle is zero.
        /// </summary>
        public static implicit operator FlexLibrary(System.IntPtr pointer)
        {
            return new FlexLibrary { Handle = pointer };
        }
    }

    public class FlexImports
    {
        #region Constants

        /// <summary>
        /// DllImport appends .dll when the name has no extension, and the library is located at the
        /// first call into an import, not when FlexImports itself is loaded.
        /// </summary>
        const string FLEX_DLL = "NvFlexReleaseD3D_x64";
        public const int FlexVersion = 120;

        #endregion

        #region Library Creation

        /// <summary>
        /// errorCallBack is a raw function pointer, such as one from
        /// Marshal.GetFunctionPointerForDelegate over a FlexErrorDelegate. The delegate must stay
        /// referenced for as long as the library may call it, since the native pointer alone does
        /// not keep it from being collected.
        /// </summary>
        [DllImport(FLEX_DLL, EntryPoint = "NvFlexInit")]
        public static extern System.IntPtr NvFlexInit(int version, System.IntPtr errorCallBack, ref FlexInitDescription desc);

        /// <summary>
        /// Takes the handle that NvFlexInit returned.
        /// </summary>
        [DllImport(FLEX_DLL, EntryPoint = "NvFlexShutdown")]
        public static extern void NvFlexShutdown(System.IntPtr library);

        [DllImport(FLEX_DLL, EntryPoint = "NvFlexGetVersion")]
        public static extern int NvFlexGetVersion();

        #endregion

        #region Solver Creation

        /// <summary>
        /// The returned solver pointer is the first argument of the solver-level imports below,
        /// including NvFlexDestroySolver.
        /// </summary>
        [DllImport(FLEX_DLL, EntryPoint = "NvFlexCreateSolver")]
        public static extern System.IntPtr NvFlexCreateSolver(System.IntPtr library, ref SolverDescription solverDescription);

        [DllImport(FLEX_DLL, EntryPoint = "NvFlexGetSolverDesc")]
        public static extern System.IntPtr NvFlexGetSolverDesc(System.IntPtr library, out SolverDescription solverDescription);

        [DllImport(FLEX_DLL, EntryPoint = "NvFlexDestroySolver")]
        public static extern int NvFlexDestroySolver(System.IntPtr solver);

        [DllImport(FLEX_DLL, EntryPoint = "NvFlexGetSolverLibrary")]
        public static extern System.IntPtr NvFlexGetSolverLibrary(System.IntPtr solver);

        /// <summary>
        /// The callback struct travels by value in both directions; the function behind pPtr must
        /// stay callable while registered, so its delegate needs a live managed reference just as
        /// the error callback does.
        /// </summary>
        [DllImport(FLEX_DLL, EntryPoint = "NvFlexRegisterSolverCallback")]
        public static extern FlexSolverCallback NvFlexRegisterSolverCallback(System.IntPtr solver, FlexSolverCallback function, SolverCallbackStage stage);

        #endregion

        #region Functions

        /// <summary>
        /// bool is marshalled as a 4-byte Win32 BOOL by default, so enableTimers crosses as 0 or 1
        /// in an int-sized slot.
        /// </summary>
        [DllImport(FLEX_DLL, EntryPoint = "NvFlexUpdateSolver")]
        public static extern void NvFlexUpdateSolver(System.IntPtr solver, float dt, int substeps, bool enableTimers);

        #endregion
        #region Simulation Setup

        /// <summary>
        /// p must point to memory holding a FlexParams in its declared layout, for example a pinned
        /// local or Marshal.AllocHGlobal(Marshal.SizeOf&lt;FlexParams&gt;()); NvFlexGetParams
        /// writes into the same kind of block, so it must be at least that large.
        /// </summary>
        [DllImport(FLEX_DLL, EntryPoint = "NvFlexSetParams")]
        public static extern void NvFlexSetParams(System.IntPtr solver, System.IntPtr p);

        [DllImport(FLEX_DLL, EntryPoint = "NvFlexGetParams")]
        public static extern void NvFlexGetParams(System.IntPtr solver, System.IntPtr p);

        /// <summary>
        /// copyDescription is a raw pointer, so a CopyDescription must sit in pinned or unmanaged
        /// memory for the call; new CopyDescription(n) starts both offsets at zero and covers n
        /// elements, and the same holds for the get and set calls that follow.
        /// </summary>
        [DllImport(FLEX_DLL, EntryPoint = "NvFlexSetActive")]
        public static extern void NvFlexSetActive(System.IntPtr solver, System.IntPtr indicesBuffer, System.IntPtr copyDescription);

        [DllImport(FLEX_DLL, EntryPoint = "NvFlexGetActive")]
        public static extern void NvFlexGetActive(System.IntPtr solver, System.IntPtr buffer, System.IntPtr copyDescription);

        /// <summary>
        /// Takes a plain count, unlike NvFlexSetActive, which copies indices out of a buffer.
        /// </summary>
        [DllImport(FLEX_DLL, EntryPoint = "NvFlexSetActiveCount")]
        public static extern void NvFlexSetActiveCount(System.IntPtr solver, int n);

        [DllImport(FLEX_DLL, EntryPoint = "NvFlexGetActiveCount")]
        public static extern int NvFlexGetActiveCount(System.IntPtr solver);

        /// <summary>
        /// Set the list of particles to simulate
        /// </summary>
        /// <param name="solver"></param>
        /// <param name="buffer"></param>
        /// <param name="copyDescription"></param>
        [DllImport(FLEX_DLL, EntryPoint = "NvFlexSetParticles")]
        public static extern void NvFlexSetParticles(System.IntPtr solver, System.IntPtr buffer, System.IntPtr copyDescription);

        /// <summary>
        /// The buffer arguments in this group are buffer handles such as NvFlexAllocBuffer or
        /// NvFlexRegisterD3DBuffer return, not pointers to managed memory.
        /// </summary>
        [DllImport(FLEX_DLL, EntryPoint = "NvFlexGetParticles")]
        public static extern void NvFlexGetParticles(System.IntPtr solver, System.IntPtr buffer, System.IntPtr copyDescription);

        [DllImport(FLEX_DLL, EntryPoint = "NvFlexSetRestParticles")]
        public static extern void NvFlexSetRestParticles(System.IntPtr solver, System.IntPtr buffer, System.IntPtr copyDescription);

        [DllImport(FLEX_DLL, EntryPoint = "NvFlexGetRestParticles")]
        public static extern void NvFlexGetRestParticles(System.IntPtr solver, System.IntPtr buffer, System.IntPtr copyDescription);

        [DllImport(FLEX_DLL, EntryPoint = "NvFlexGetSmoothParticles")]
        public static extern void NvFlexGetSmoothParticles(System.IntPtr solver, System.IntPtr buffer, System.IntPtr copyDescription);

        [DllImport(FLEX_DLL, EntryPoint = "NvFlexSetVelocities")]
        public static extern void NvFlexSetVelocities(System.IntPtr solver, System.IntPtr buffer, System.IntPtr copyDescription);

        [DllImport(FLEX_DLL, EntryPoint = "NvFlexGetVelocities")]
        public static extern void NvFlexGetVelocities(System.IntPtr solver, System.IntPtr buffer, System.IntPtr copyDescription);

        [DllImport(FLEX_DLL, EntryPoint = "NvFlexSetPhases")]
        public static extern void NvFlexSetPhases(System.IntPtr solver, System.IntPtr buffer, System.IntPtr copyDescription);

        [DllImport(FLEX_DLL, EntryPoint = "NvFlexGetPhases")]
        public static extern void NvFlexGetPhases(System.IntPtr solver, System.IntPtr buffer, System.IntPtr copyDescription);

        [DllImport(FLEX_DLL, EntryPoint = "NvFlexSetNormals")]
        public static extern void NvFlexSetNormals(System.IntPtr solver, System.IntPtr buffer, System.IntPtr copyDescription);

        [DllImport(FLEX_DLL, EntryPoint = "NvFlexGetNormals")]
        public static extern void NvFlexGetNormals(System.IntPtr solver, System.IntPtr buffer, System.IntPtr copyDescription);

        /// <summary>
        /// Three parallel buffers share the single count n passed by value; NvFlexGetSprings reads
        /// back into buffers of the same shape.
        /// </summary>
        [DllImport(FLEX_DLL, EntryPoint = "NvFlexSetSprings")]
        public static extern void NvFlexSetSprings(System.IntPtr solver, System.IntPtr indicesBuffer, System.IntPtr restLengthsBuffer, System.IntPtr stiffnessBuffer, int n);

        [DllImport(FLEX_DLL, EntryPoint = "NvFlexGetSprings")]
        public static extern void NvFlexGetSprings(System.IntPtr solver, System.IntPtr indicesBuffer, System.IntPtr restLengthsBuffer, System.IntPtr stiffnessBuffer, int n);

        #endregion

        #region Flex Extension API

        #endregion

        #region Collision Shapes

        /// <summary>
        /// The seven parallel arrays share numShapes. geometry holds CollisionGeometry unions, and
        /// each shapeFlags entry puts a geometry type in the TypeMask bits 0x7 alongside Dynamic or
        /// Trigger bits from CollisionShapeFlags.
        /// </summary>
        [DllImport(FLEX_DLL, EntryPoint = "NvFlexSetShapes")]
        public static extern void NvFlexSetShapes(System.IntPtr solver, System.IntPtr geometry, System.IntPtr shapePositions, System.IntPtr shapeRotations, System.IntPtr shapePrevPositions, System.IntPtr shapePrevRotations, System.IntPtr shapeFlags, int numShapes);

        #endregion

        #region Rigidbodies

        /// <summary>
        /// numRigids and numIndices are the only sizes given, so every pointer must reach memory
        /// covering whichever of the two counts its array is measured by.
        /// </summary>
        [DllImport(FLEX_DLL, EntryPoint = "NvFlexSetRigids")]
        public static extern void NvFlexSetRigids(System.IntPtr solver, System.IntPtr offsets, System.IntPtr indices, System.IntPtr restPositions, System.IntPtr restNormals, System.IntPtr stiffness, System.IntPtr thresholds, System.IntPtr creeps, System.IntPtr rotations, System.IntPtr translations, int numRigids, int numIndices);

        /// <summary>
        /// No counts are passed here, so the destination buffers must already be large enough for
        /// the data last set through NvFlexSetRigids.
        /// </summary>
        [DllImport(FLEX_DLL, EntryPoint = "NvFlexGetRigids")]
        public static extern void NvFlexGetRigids(System.IntPtr solver, System.IntPtr offsets, System.IntPtr indices, System.IntPtr restPositions, System.IntPtr restNormals, System.IntPtr stiffness, System.IntPtr thresholds, System.IntPtr creeps, System.IntPtr rotations, System.IntPtr translations);

        #endregion

        #region Triangles & Tri-meshes

        /// <summary>
        /// The id returned is passed back to the update, bounds and destroy calls, together with
        /// the same library handle.
        /// </summary>
        [DllImport(FLEX_DLL, EntryPoint = "NvFlexCreateTriangleMesh")]
        public static extern TriangleMeshId NvFlexCreateTriangleMesh(System.IntPtr lib);

        [DllImport(FLEX_DLL, EntryPoint = "NvFlexDestroyTriangleMesh")]
        public static extern void NvFlexDestroyTriangleMesh(System.IntPtr lib, TriangleMeshId id);
        // updates mesh with new data (meshes are considered static until this method is called)
        [DllImport(FLEX_DLL, EntryPoint = "NvFlexUpdateTriangleMesh")]
        public static extern void NvFlexUpdateTriangleMesh(System.IntPtr lib, TriangleMeshId id, System.IntPtr vertexBuffer, System.IntPtr indexBuffer, int numVertices, int numTriangles, ref Vector3 lower, ref Vector3 upper);

        /// <summary>
        /// The pointer form lets a caller pass addresses of locals, such as &amp;lower and
        /// &amp;upper, for the library to fill; it needs an unsafe context.
        /// </summary>
        [DllImport(FLEX_DLL, EntryPoint = "NvFlexGetTriangleMeshBounds")]
        public static unsafe extern void NvFlexGetTriangleMeshBounds(System.IntPtr lib, TriangleMeshId id, Vector3* lower, Vector3* upper);

        /// <summary>
        /// n gives the capacity of meshes, and the int result is the count the library reports.
        /// </summary>
        [DllImport(FLEX_DLL, EntryPoint = "NvFlexGetTriangleMeshes")]
        public static extern int NvFlexGetTriangleMeshes(System.IntPtr lib, System.IntPtr meshes, int n);

        #endregion

        #region Distance Field

        /// <summary>
        /// Distance-field ids follow the same create, update and destroy cycle as triangle-mesh
        /// ids.
        /// </summary>
        [DllImport(FLEX_DLL, EntryPoint = "NvFlexCreateDistanceField")]
        public static extern DistanceFieldId NvFlexCreateDistanceField(System.IntPtr lib);

        [DllImport(FLEX_DLL, EntryPoint = "NvFlexDestroyDistanceField")]
        public static extern void NvFlexDestroyDistanceField(System.IntPtr library, DistanceFieldId distanceField);

        /// <summary>
        /// dimx, dimy and dimz describe a grid whose cell count is their product, e.g. 16, 16 and
        /// 16 give 4096 cells, which buffer is expected to cover.
        /// </summary>
        [DllImport(FLEX_DLL, EntryPoint = "NvFlexUpdateDistanceField")]
        public static extern void NvFlexUpdateDistanceField(System.IntPtr lib, DistanceFieldId distanceField, int dimx, int dimy, int dimz, System.IntPtr buffer);

        #endregion

        #region Convex Mesh

        [DllImport(FLEX_DLL, EntryPoint = "NvFlexCreateConvexMesh")]
        public static extern ConvexMeshId NvFlexCreateConvexMesh(System.IntPtr lib);

        [DllImport(FLEX_DLL, EntryPoint = "NvFlexDestroyConvexMesh")]
        public static extern void NvFlexDestroyConvexMesh(System.IntPtr library, ConvexMeshId convexMeshId);

        /// <summary>
        /// numPlanes counts the entries in planesBuffer; lower and upper are raw pointers, so the
        /// caller needs unsafe code here as in NvFlexGetConvexMeshBounds.
        /// </summary>
        [DllImport(FLEX_DLL, EntryPoint = "NvFlexUpdateConvexMesh")]
        public static unsafe extern void NvFlexUpdateConvexMesh(System.IntPtr library, ConvexMeshId id, System.IntPtr planesBuffer, int numPlanes, Vector3* lower, Vector3* upper);

        [DllImport(FLEX_DLL, EntryPoint = "NvFlexGetConvexMeshBounds")]
        public static unsafe extern void NvFlexGetConvexMeshBounds(System.IntPtr library, ConvexMeshId id, Vector3* lower, Vector3* upper);

        #endregion

        #region Force & Torque Fields
        #endregion

        #region Extensions

        /// <summary>
        /// numTris is shared by the index buffer and the normals buffer.
        /// </summary>
        [DllImport(FLEX_DLL, EntryPoint = "NvFlexSetDynamicTriangles")]
        public static extern void NvFlexSetDynamicTriangles(System.IntPtr solver, System.IntPtr indicesbuffer, System.IntPtr normals, int numTris);

        [DllImport(FLEX_DLL, EntryPoint = "NvFlexGetDynamicTriangles")]
        public static extern void NvFlexGetDynamicTriangles(System.IntPtr solver, System.IntPtr indicesbuffer, System.IntPtr normals, int numTris);

        /// <summary>
        /// Five buffers are read in parallel, with numInflatables as their one shared count.
        /// </summary>
        [DllImport(FLEX_DLL, EntryPoint = "NvFlexSetInflatables")]
        public static extern void NvFlexSetInflatables(System.IntPtr solver, System.IntPtr startTris, System.IntPtr numTris, System.IntPtr restVolumes, System.IntPtr overPressures, System.IntPtr constraintScales, int numInflatables);

        [DllImport(FLEX_DLL, EntryPoint = "NvFlexGetDensities")]
        public static extern void NvFlexGetDensities(System.IntPtr solver, System.IntPtr densityBuffer, System.IntPtr copyDescription);

        /// <summary>
        /// q1, q2 and q3 share one copyDescription, so the same offsets and element count apply to
        /// each of the three outputs.
        /// </summary>
        [DllImport(FLEX_DLL, EntryPoint = "NvFlexGetAnisotropy")]
        public static extern void NvFlexGetAnisotropy(System.IntPtr solver, System.IntPtr q1, System.IntPtr q2, System.IntPtr q3, System.IntPtr copyDescription);

        [DllImport(FLEX_DLL, EntryPoint = "NvFlexGetDeviceLatency")]
        private static extern void NvFlexGetDeviceLatencyNative(System.IntPtr solver, out ulong begin, out ulong end, out ulong frequency);

        public static void NvFlexGetDeviceLatency(System.IntPtr solver, TriangleMeshId id)
        {
            ulong begin, end, frequency;
            NvFlexGetDeviceLatencyNative(solver, out begin, out end, out frequency);
        }

        #endregion

        #region Diffuse Material
        /// <summary>
        /// Unlike the setter, the count comes back through a pointer argument rather than as an int
        /// parameter.
        /// </summary>
        [DllImport(FLEX_DLL, EntryPoint = "NvFlexGetDiffuseParticles")]
        public static extern int NvFlexGetDiffuseParticles(System.IntPtr solver, System.IntPtr p, System.IntPtr v, System.IntPtr count);

        [DllImport(FLEX_DLL, EntryPoint = "NvFlexSetDiffuseParticles")]
        public static extern void NvFlexSetDiffuseParticles(System.IntPtr solver, System.IntPtr p, System.IntPtr v, int n);
        #endregion

        #region Outdated/renamed

        /// <summary>
        /// Four output buffers are filled in one call, and none has a count argument, so each must
        /// already be sized for the solver's contents.
        /// </summary>
        [DllImport(FLEX_DLL, EntryPoint = "NvFlexGetContacts")]
        public static extern void NvFlexGetContacts(System.IntPtr solver, System.IntPtr planes, System.IntPtr velocities, System.IntPtr indices, System.IntPtr counts);

        #endregion

        #region Neighbouring information

        /// <summary>
        /// apiToInternal and internalToApi are index remapping tables returned alongside the
        /// neighbor lists and counts.
        /// </summary>
        [DllImport(FLEX_DLL, EntryPoint = "NvFlexGetNeighbors")]
        public static extern void NvFlexGetNeighbors(System.IntPtr solver, System.IntPtr neighbors, System.IntPtr counts, System.IntPtr apiToInternal, System.IntPtr internalToApi);

        #endregion

        #region Solver params

        // returns an ABBB of the particle positions in the solver (could be used for broadphase collisions outside of Flex)
        [DllImport(FLEX_DLL, EntryPoint = "NvFlexGetBounds")]
        public static extern void NvFlexGetBounds(System.IntPtr solver, System.IntPtr lowerBuffer, System.IntPtr upperBuffer);

        #endregion

        #region Timers

        /// <summary>
        /// timers must point to memory at least the size of FlexTimers, whose field order matches
        /// the values read back.
        /// </summary>
        [DllImport(FLEX_DLL, EntryPoint = "NvFlexGetTimers")]
        public static extern void NvFlexGetTimers(System.IntPtr solver, System.IntPtr timers);

        #endregion

        #region Buffers

        // allocate buffer, stride = element stride in bytes
        [DllImport(FLEX_DLL, EntryPoint = "NvFlexAllocBuffer")]
        public static extern System.IntPtr NvFlexAllocBuffer(System.IntPtr library, int elementCount, int stride, BufferType bufferType);

        // free buffer
        [DllImport(FLEX_DLL, EntryPoint = "NvFlexFreeBuffer")]
        public static extern System.IntPtr NvFlexFreeBuffer(System.IntPtr buffer);

        /// <summary>
        /// Pair each map with NvFlexUnmap on the same handle; FlexMapFlags selects the map mode.
        /// </summary>
        [DllImport(FLEX_DLL, EntryPoint = "NvFlexMap")]
        public static extern System.IntPtr NvFlexMap(System.IntPtr buffer, FlexMapFlags flags);

        // unmap buffer
        [DllImport(FLEX_DLL, EntryPoint = "NvFlexUnmap")]
        public static extern void NvFlexUnmap(System.IntPtr buffer);

        #endregion

        #region Interoperability Interface

        /// <summary>
        /// buffer is the native pointer of an existing Direct3D 11 buffer, such as SharpDX's
        /// NativePointer, described by its element count and byte stride; the returned handle is
        /// later released with NvFlexUnregisterD3DBuffer.
        /// </summary>
        [DllImport(FLEX_DLL, EntryPoint = "NvFlexRegisterD3DBuffer")]
        public static extern System.IntPtr NvFlexRegisterD3DBuffer(System.IntPtr library, System.IntPtr buffer, int elementCount, int stride);

        [DllImport(FLEX_DLL, EntryPoint = "NvFlexUnregisterD3DBuffer")]
        public static extern void NvFlexUnregisterD3DBuffer(System.IntPtr buffer);

        /// <summary>
        /// The native text is copied into a managed string and left owned by the library.
        /// </summary>
        [DllImport(FLEX_DLL, EntryPoint = "NvFlexGetDeviceName")]
        private static extern System.IntPtr NvFlexGetDeviceNameNative(System.IntPtr library);

        /// <summary>
        /// Marshal.PtrToStringAnsi returns null when the native call yields IntPtr.Zero, so callers
        /// can receive null.
        /// </summary>
        public static string NvFlexGetDeviceName(System.IntPtr library)
        {
            return Marshal.PtrToStringAnsi(NvFlexGetDeviceNameNative(library));
        }

        /// <summary>
        /// Returns the current CUDA context
        /// </summary>
        /// <param name="library">The library.</param>
        /// <param name="device">The device.</param>
        /// <param name="context">The context.</param>
        [DllImport(FLEX_DLL, EntryPoint = "NvFlexGetDeviceAndContext")]
        public static extern void NvFlexGetDeviceAndContext(System.IntPtr library, out System.IntPtr device, out System.IntPtr context);

        #endregion

        #region Phase Constructions

        /// <summary>
        /// Each part is masked into its own bit range before the OR, so no part can spill into
        /// another. Group 5, flags Fluid 0x00400000 and channels Channel0 0x01000000 give
        /// 0x01400005. A group of 0x00100005 keeps only 5 instead of also setting SelfCollide.
        /// </summary>
        public static uint NvFlexMakePhaseWithChannels(uint group, uint particleFlags, uint shapeChannels)
        {
            // These three masks equal FlexPhase.GroupMask, PhaseFlagsMask and
            // PhaseShapeChannelMask.
            uint PHASE_GROUP_MASK = 0x000FFFFF;
            uint PHASE_FLAGS_MASK = 0x00F00000;
            uint PHASE_CHANNEL_MASK = 0x7f000000;

            return (group & PHASE_GROUP_MASK) | (particleFlags & PHASE_FLAGS_MASK) | (shapeChannels & PHASE_CHANNEL_MASK);
        }

        /// <summary>
        /// Passes the full channel mask, so every result has bits 24 to 30 set: group 2 with Fluid
        /// gives 0x7F400002. Bit 31 is never set, so the value also fits in a signed int.
        /// </summary>
        public static uint NvFlexMakePhase(uint group, uint particleFlags)
        {
            uint PHASE_CHANNEL_MASK = 0x7f000000;
            return NvFlexMakePhaseWithChannels(group, particleFlags, PHASE_CHANNEL_MASK);
        }

        #endregion
    }
}
