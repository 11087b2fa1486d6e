/*
 * Groups the eight compute kernels of the 3D fluid solver, all entry points of one effect file,
 * into one shader collection. The fields are never assigned in this class; each is described by
 * its ShaderDescriptor attribute and is expected to be filled by whatever builds the collection,
 * as FluidSolver3d does through CreateShaderCollection. The getters only hand out the stored
 * shaders, and FluidSolver3d decides the order in which they run. Dispose passes each of the eight
 * fields by reference to SafeDispose.
 */
using SeldaVik.Core.Graphics;
using System;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
    [ShaderCollection("Fluid solver 3d", SchaderCollectionStorage.Default)]
    public class Fluid3dShaders : IDisposable
    {
        /// <summary>
        /// Kernels are picked by entry-point name within the same file, so renaming a kernel in the
        /// effect needs the matching string changed here.
        /// </summary>
        [ShaderDescriptor("/fx/algorithms//fluids/Fluid3d.fx", "CS_Advect_Velocity", ShaderByteCodeType.ComputeShader)]
        ComputeShaderResource advectVelocity;

        [ShaderDescriptor("/fx/algorithms//fluids/Fluid3d.fx", "CS_Advect_Temperature", ShaderByteCodeType.ComputeShader)]
        ComputeShaderResource advectTemperature;

        [ShaderDescriptor("/fx/algorithms//fluids/Fluid3d.fx", "CS_Advect_Density", ShaderByteCodeType.ComputeShader)]
        ComputeShaderResource advectDensity;

        [ShaderDescriptor("/fx/algorithms//fluids/Fluid3d.fx", "CS_Buoyancy", ShaderByteCodeType.ComputeShader)]
        ComputeShaderResource buoyancy;

        [ShaderDescriptor("/fx/algorithms//fluids/Fluid3d.fx", "CS_SubtractGradient", ShaderByteCodeType.ComputeShader)]
        ComputeShaderResource gradient;

        [ShaderDescriptor("/fx/algorithms//fluids/Fluid3d.fx", "CS_Jacobi", ShaderByteCodeType.ComputeShader)]
        ComputeShaderResource jacobi;

        [ShaderDescriptor("/fx/algorithms//fluids/Fluid3d.fx", "CS_Divergence", ShaderByteCodeType.ComputeShader)]
        ComputeShaderResource divergrence;

        [ShaderDescriptor("/fx/algorithms//fluids/Fluid3d.fx", "CS_Emit", ShaderByteCodeType.ComputeShader)]
        ComputeShaderResource emit;




        /// <summary>
        /// Each getter returns the field as stored, so it is null until the collection has been
        /// filled.
        /// </summary>
        public ComputeShaderResource AdvectVelocity() => advectVelocity;

        public ComputeShaderResource AdvectTemperature() => advectTemperature;

        public ComputeShaderResource AdvectDensity() => advectDensity;

        public ComputeShaderResource Buoyancy() => buoyancy;

        public ComputeShaderResource SubtractGradient() => gradient;

        public ComputeShaderResource Jacobi() => jacobi;

        public ComputeShaderResource Divergence() => divergrence;

        public ComputeShaderResource Emit() => emit;




        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref advectVelocity);
            SeldaVik.Core.Utilities.SafeDispose(ref advectDensity);
            SeldaVik.Core.Utilities.SafeDispose(ref advectTemperature);
            SeldaVik.Core.Utilities.SafeDispose(ref buoyancy);
            SeldaVik.Core.Utilities.SafeDispose(ref gradient);
            SeldaVik.Core.Utilities.SafeDispose(ref jacobi);
            SeldaVik.Core.Utilities.SafeDispose(ref divergrence);
            SeldaVik.Core.Utilities.SafeDispose(ref emit);
        }
    }
}
