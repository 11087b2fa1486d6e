/*
 * Selects one variant of the geometry vertex emitter compute shader from seven flags. The variants
 * sit in four arrays, split by whether the model supplies normals and texture coordinates. Within
 * an array, each flag that the array still varies adds a power of two to the index, and flags the
 * array fixes or lacks are ignored. Dispose releases all four arrays.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    [ShaderCollection("Particles : geometry vertex emitter", SchaderCollectionStorage.PreferShared)]
    public class GeometryEmitterShaders : IDisposable
    {
        /// <summary>
        /// This is the base set: every particle macro listed here is switched by a flag, and the
        /// model macros stay off.
        /// </summary>
        [ShaderDescriptor("/fx/particles/emitters//GeometryEmitter.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("RANDOMIZE_INDEX", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_INITIALPOSITION", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_EMITTERID", ShaderBoolMacro.Mode.ZeroOne)]
        ComputeShaderResource[] noNormalsNoTexture;


        /// <summary>
        /// Color is fixed on in this set, so GetEmitter's color flag plays no part in its index.
        /// </summary>
        [ShaderDescriptor("/fx/particles/emitters//GeometryEmitter.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderMacro("MODEL_HAS_TEXCOORD", "1")]
        [ShaderMacro("PARTICLE_ENABLE_COLOR", "1")]
        [ShaderBoolMacro("RANDOMIZE_INDEX", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_INITIALPOSITION", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_EMITTERID", ShaderBoolMacro.Mode.ZeroOne)]
        ComputeShaderResource[] NoNormalsHasTexture;

        [ShaderDescriptor("/fx/particles/emitters//GeometryEmitter.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderMacro("MODEL_HAS_NORMALS", "1")]
        [ShaderBoolMacro("RANDOMIZE_INDEX", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_INITIALPOSITION", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_COLOR", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_NORMALS", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_EMITTERID", ShaderBoolMacro.Mode.ZeroOne)]
        ComputeShaderResource[] HasNormalsNoTexture;
        
        [ShaderDescriptor("/fx/particles/emitters//GeometryEmitter.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderMacro("MODEL_HAS_NORMALS", "1")]
        [ShaderMacro("MODEL_HAS_TEXCOORD", "1")]
        [ShaderMacro("PARTICLE_ENABLE_COLOR", "1")]
        [ShaderBoolMacro("RANDOMIZE_INDEX", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_INITIALPOSITION", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_NORMALS", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_EMITTERID", ShaderBoolMacro.Mode.ZeroOne)]
        ComputeShaderResource[] NormalsAndTextureFetch;

        /// <summary>
        /// readnormals and fetchTexture choose the array, and the remaining flags build the index
        /// inside it. writeNormals only counts where model normals are read, and color only counts
        /// where no texture is fetched.
        /// </summary>
        public ComputeShaderResource GetEmitter(bool initial, bool color, bool readnormals, bool writeNormals, bool fetchTexture, bool emitterID, bool randomize)
        {
            if (readnormals)
            {
                if (fetchTexture)
                {
                    // normals + tex + color
                    int texIndex = 0;
                    // Four flags give indices 0 to 15, with color ignored. For example,
                    // writeNormals, emitterID, initial and randomize all true give 8 + 4 + 2 + 1 =
                    // 15.
                    if (writeNormals) texIndex += 8;
                    if (emitterID) texIndex += 4; 
                    if (initial) texIndex += 2;
                    if (randomize) texIndex += 1;
                    return NormalsAndTextureFetch[texIndex];
                }
                else
                {
                    int texIndex = 0;
                    // Five flags give indices 0 to 31. For example, writeNormals, initial and
                    // randomize true with the rest false give 16 + 4 + 1 = 21.
                    if (writeNormals) texIndex += 16;
                    if (emitterID) texIndex += 8;
                    if (initial) texIndex += 4;
                    if (color) texIndex += 2;
                    if (randomize) texIndex += 1;
                    return HasNormalsNoTexture[texIndex];
                }
            }
            else
            {
                if (fetchTexture)
                {
                    // Without model normals writeNormals is ignored, and color is fixed on here,
                    // which leaves three flags and indices 0 to 7. For example, emitterID and
                    // randomize give 4 + 1 = 5.
                    int texIndex = 0;
                    if (emitterID) texIndex += 4;
                    if (initial) texIndex += 2;
                    if (randomize) texIndex += 1;
                    return NoNormalsHasTexture[texIndex];
                }
                else
                {
                    int texIndex = 0;
                    // Four flags give indices 0 to 15, with writeNormals ignored. For example,
                    // initial and color alone give 4 + 2 = 6.
                    if (emitterID) texIndex += 8;
                    if (initial) texIndex += 4;
                    if (color) texIndex += 2;
                    if (randomize) texIndex += 1;
                    return noNormalsNoTexture[texIndex];

                }   
            }
        }

        public void Dispose()
        {
            Utilities.SafeDisposeAll(HasNormalsNoTexture);
            Utilities.SafeDisposeAll(NoNormalsHasTexture);
            Utilities.SafeDisposeAll(noNormalsNoTexture);
            Utilities.SafeDisposeAll(NormalsAndTextureFetch);
        }
    }
}
