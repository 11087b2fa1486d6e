/*
 * Wraps one native Flex solver handle and a managed copy of its parameters. The constructor
 * creates the solver from the library pointer and a description, then reads the solver's starting
 * parameters into the managed copy. Callers change that copy through SolverParameters or the
 * collision-plane helpers, and the changes reach the native solver only when UpdateParameters
 * runs. Update advances the simulation, and Dispose releases the handle once.
 */
using System;
using SharpDX;
using System.Collections.Generic;
using SeldaVik.Graphics.Direct3D11.Flex.Interop;

namespace SeldaVik.Graphics.Direct3D11.Flex
{
    //----------------------------------------------------------------------------------------------
    public class Solver : IDisposable
    {
        //------------------------------------------------------------------------------------------
        private readonly SolverDescription solverDescription;
        /// <summary>
        /// Supplies the LibraryPointer that the constructor passes when it creates the native
        /// solver.
        /// </summary>
        private readonly FlexLibrary library;
        

        //------------------------------------------------------------------------------------------
        private IntPtr nativePointer;
        /// <summary>
        /// The native solver does not see changes to this copy until UpdateParameters sends it.
        /// </summary>
        private FlexParams solverParameters;


        //------------------------------------------------------------------------------------------
        public IntPtr NativePointer => nativePointer;
        /// <summary>
        /// These limits are read from the description fixed at construction, so they never change
        /// for the life of the solver.
        /// </summary>
        public int MaxParticles => solverDescription.maxParticles;
        public int MaxDiffuseParticles => solverDescription.maxDiffuseParticles;
        public int MaxNeighborsPerParticle => solverDescription.maxNeighborsPerParticle;
        /// <summary>
        /// FlexParams is an unmanaged struct, so the getter returns a copy. To change it, edit that
        /// copy and assign it back, then call UpdateParameters.
        /// </summary>
        public FlexParams SolverParameters 
        { 
            get => solverParameters;
            set => solverParameters = value; 
        }
        public SolverDescription Description => solverDescription;
        public FlexLibrary Library => library;


        //------------------------------------------------------------------------------------------
        public void SetCollisionPlane(Plane plane, bool performUpdate = true)
        {
            SetCollisionPlanes(new[] { plane }, performUpdate);
        }
        public void SetCollisionPlanes(IReadOnlyList<Plane> planes, bool performUpdate = true)
        {
            // Only eight plane slots exist, so the count is capped at 8. An empty list sets the
            // count to 0 and leaves the old plane fields unchanged.
            solverParameters.mNumPlanes = Math.Min(planes.Count, 8);
            if (planes.Count > 0)
            {
                solverParameters.mPlane0 = planes[0];
                // The modulo fills all eight slots with in-range entries. For example, with 3
                // planes the slots receive planes 0,1,2,0,1,2,0,1, and mNumPlanes is 3.
                solverParameters.mPlane1 = planes[1 % planes.Count];
                solverParameters.mPlane2 = planes[2 % planes.Count];
                solverParameters.mPlane3 = planes[3 % planes.Count];
                solverParameters.mPlane4 = planes[4 % planes.Count];
                solverParameters.mPlane5 = planes[5 % planes.Count];
                solverParameters.mPlane6 = planes[6 % planes.Count];
                solverParameters.mPlane7 = planes[7 % planes.Count];
            }

            // Passing false lets a caller make several changes and send them with a single
            // UpdateParameters call.
            if (performUpdate)
            {
                UpdateParameters();
            }
        }

        //------------------------------------------------------------------------------------------
        public Solver(FlexLibrary library, int maxParticles, int maxDiffuseParticles, 
            int maxNeighborsPerParticle = 96, int maxContactPerParticle = 6,
            FeatureMode featureMode = FeatureMode.Default)
        {
            if (library == null)
                throw new ArgumentNullException(nameof(library));
            this.library = library;

            FlexInitDescription initDesc = new FlexInitDescription
            {
                ComputeType = ComputeType.D3D11,
                DeviceIndex = 0,
                EnableExtensions = true,
                RenderDevice = IntPtr.Zero,
                RenderContext = IntPtr.Zero,
            };

            solverDescription = new SolverDescription()
            {
                featureMode = featureMode,
                maxDiffuseParticles = maxDiffuseParticles,
                maxNeighborsPerParticle = maxNeighborsPerParticle,
                maxParticles = maxParticles,
                maxContactsPerParticle = maxContactPerParticle
            };

            // The description is passed by ref to the native create call, and the returned handle
            // is used by every later call.
            nativePointer = FlexImports.NvFlexCreateSolver(this.library.LibraryPointer, ref solverDescription);

            unsafe
            {
                // The field is pinned so that the native call can write the new solver's starting
                // parameters straight into the managed copy.
                fixed (FlexParams* solverparams = &solverParameters)
                {
                    FlexImports.NvFlexGetParams(nativePointer, new IntPtr(solverparams));
                }
            }



        }


        //------------------------------------------------------------------------------------------
        public unsafe void UpdateParameters()
        {
            // Sends the whole managed struct, so every field replaces the native value, including
            // ones the caller did not change.
            fixed ( FlexParams* solverparams = &solverParameters)
            {
                FlexImports.NvFlexSetParams(nativePointer, new IntPtr(solverparams));
            }
        }

        //------------------------------------------------------------------------------------------
        public unsafe FlexParams GetParameters()
        {
            // Reads the native solver's current parameters into a new local value. The managed
            // copy in solverParameters stays as it was.
            FlexParams fp = new FlexParams();
            // The local lives on the stack, so it can be addressed without a fixed block.
            FlexParams* solverparams = &fp;
            FlexImports.NvFlexGetParams(nativePointer, new IntPtr(solverparams));
            return fp;
        }


        //------------------------------------------------------------------------------------------
        public void Update(float dt, int subSteps)
        {
            // Steps the native solver with the parameters it last received, so changes not yet
            // sent by UpdateParameters have no effect here.
            FlexImports.NvFlexUpdateSolver(NativePointer, dt, subSteps, false);
        }


        //------------------------------------------------------------------------------------------
        public void Dispose()
        {
            // Zeroing the handle after destroying it makes repeated Dispose calls do nothing.
            if (nativePointer != IntPtr.Zero)
            {
                FlexImports.NvFlexDestroySolver(nativePointer);
                nativePointer = IntPtr.Zero;
            }
        }
    }
}
