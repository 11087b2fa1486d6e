/*
 * Groups four compute shaders from a single effect file and hands each one out through an
 * accessor. Each field's descriptor gives the entry point it is compiled from. Dispose releases
 * all four shaders.
 */
using System;
using SharpDX;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Geometry;
using SharpDX.Direct3D11;
using SharpDX.Direct3D;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11.Particles;
using static SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class FlexInteropShaders : IDisposable
    {
        #region CS Shaders

        /// <summary>
        /// Entry point CS_SetPositionMass_Uniform.
        /// </summary>
        [ShaderDescriptor("/fx/particles//misc/FlexInterop.fx", "CS_SetPositionMass_Uniform", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource setuniformmass;

        /// <summary>
        /// Entry point CS_SetPositionInverseMass_Buffer.
        /// </summary>
        [ShaderDescriptor("/fx/particles//misc/FlexInterop.fx", "CS_SetPositionInverseMass_Buffer", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource setinverseMass;

        /// <summary>
        /// Entry point CS_ExtractPosition.
        /// </summary>
        [ShaderDescriptor("/fx/particles//misc/FlexInterop.fx", "CS_ExtractPosition", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource extractposition;

        /// <summary>
        /// Entry point CS_SetActiveIndices.
        /// </summary>
        [ShaderDescriptor("/fx/particles//misc/FlexInterop.fx", "CS_SetActiveIndices", ShaderByteCodeType.ComputeShader)]
        private ComputeShaderResource setactiveindices;

        #endregion

        /// <summary>
        /// Releases all four compute shaders.
        /// </summary>
        public void Dispose()
        {
            SafeDispose(ref setuniformmass);
            SafeDispose(ref extractposition);
            SafeDispose(ref setactiveindices);
            SafeDispose(ref setinverseMass);
        }

        /// <summary>
        /// Returns the stored shader as it is, without loading or checking it.
        /// </summary>
        public ComputeShaderResource SetUniformMass()
        {
            return setuniformmass;
        }

        /// <summary>
        /// Returns the stored shader as it is, without loading or checking it.
        /// </summary>
        public ComputeShaderResource ExtractPosition()
        {
            return extractposition;
        }

        /// <summary>
        /// Returns the stored shader as it is, without loading or checking it.
        /// </summary>
        public ComputeShaderResource SetActiveIndices()
        {
            return setactiveindices;
        }

        /// <summary>
        /// Returns the shader built from CS_SetPositionInverseMass_Buffer.
        /// </summary>
        public ComputeShaderResource SetInverseMass()
        {
            return setinverseMass;
        }
    }    
}
