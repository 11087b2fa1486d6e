/*
 * Selects one variant of the geometry face emitter compute shader from six flags. Variants are
 * kept in four arrays, split by whether the model supplies normals and texture coordinates.
 * GetEmitter sums powers of two for the flags each array still varies. Unlike the vertex emitter
 * there is no randomize flag, and writeNormals carries a low weight instead of the highest.
 * Dispose releases all four arrays.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    [ShaderCollection("Particles : geometry face emitter", SchaderCollectionStorage.PreferShared)]
    public class GeometryFaceEmitterShaders : IDisposable
    {
        [ShaderDescriptor("/fx/particles/emitters//GeometryFaceEmitter.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_ENABLE_INITIALPOSITION", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_EMITTERID", ShaderBoolMacro.Mode.ZeroOne)]
        ComputeShaderResource[] basic;


        /// <summary>
        /// Color is fixed on in this set, so the color flag is not part of its index.
        /// </summary>
        [ShaderDescriptor("/fx/particles/emitters//GeometryFaceEmitter.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderMacro("MODEL_HAS_TEXCOORD", "1")]
        [ShaderMacro("PARTICLE_ENABLE_COLOR", "1")]
        [ShaderBoolMacro("PARTICLE_ENABLE_INITIALPOSITION", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_EMITTERID", ShaderBoolMacro.Mode.ZeroOne)]
        ComputeShaderResource[] colorFetch;

        /// <summary>
        /// Model normals are read here, while the particle color and normals macros stay
        /// switchable.
        /// </summary>
        [ShaderDescriptor("/fx/particles/emitters//GeometryFaceEmitter.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderMacro("MODEL_HAS_NORMALS", "1")]
        [ShaderBoolMacro("PARTICLE_ENABLE_INITIALPOSITION", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_NORMALS", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_EMITTERID", ShaderBoolMacro.Mode.ZeroOne)]
        ComputeShaderResource[] normalsFetch;
        
        [ShaderDescriptor("/fx/particles/emitters//GeometryFaceEmitter.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderMacro("MODEL_HAS_NORMALS", "1")]
        [ShaderMacro("MODEL_HAS_TEXCOORD", "1")]
        [ShaderMacro("PARTICLE_ENABLE_COLOR", "1")]
        [ShaderBoolMacro("PARTICLE_ENABLE_INITIALPOSITION", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_NORMALS", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_EMITTERID", ShaderBoolMacro.Mode.ZeroOne)]
        ComputeShaderResource[] normalsTextureFetch;

        /// <summary>
        /// color is ignored whenever fetchTexture is true, and writeNormals is ignored whenever
        /// readnormals is false.
        /// </summary>
        public ComputeShaderResource GetEmitter(bool initial, bool color, bool readnormals, bool writeNormals, bool fetchTexture, bool emitterID)
        {
            if (readnormals)
            {
                if (fetchTexture)
                {
                    // Indices run 0 to 7. For example, emitterID and writeNormals give 4 + 1 = 5.
                    int texIndex = 0;
                    if (emitterID) texIndex += 4;
                    if (initial) texIndex += 2;
                    if (writeNormals) texIndex += 1;
                    return normalsTextureFetch[texIndex];
                }
                else
                {
                    // Indices run 0 to 15, with writeNormals at weight 2 and color at weight 1.
                    // For example, initial and color give 4 + 1 = 5.
                    int texIndex = 0;
                    if (emitterID) texIndex += 8;
                    if (initial) texIndex += 4;
                    if (writeNormals) texIndex += 2;
                    if (color) texIndex += 1;
                    return normalsFetch[texIndex];
                }
            }
            else
            {
                if (fetchTexture)
                {
                    int texIndex = 0;
                    // Only two flags vary here, giving indices 0 to 3; emitterID alone gives 2.
                    if (emitterID) texIndex += 2;
                    if (initial) texIndex += 1;
                    return colorFetch[texIndex];
                }
                else
                {
                    int texIndex = 0;
                    // Indices run 0 to 7, and emitterID, initial and color all true give 7.
                    if (emitterID) texIndex += 4;
                    if (initial) texIndex += 2;
                    if (color) texIndex += 1;
                    return basic[texIndex];

                }
            }
        }

        public void Dispose()
        {
            Utilities.SafeDisposeAll(basic);
            Utilities.SafeDisposeAll(colorFetch);
            Utilities.SafeDisposeAll(normalsFetch);
            Utilities.SafeDisposeAll(normalsTextureFetch);
        }
    }
}
