/*
 * Groups the compute shaders used to emit particles from a texture filter pass. There are filter
 * variants that compare a mask value with a MaskComparer, one shader that sets the emit count, and
 * uniform buffer emitter variants. Filters are split into a uint array and a unorm array, and each
 * array varies by comparer and by the color-texture flag. GetFilter, GetEmitCountBuilder and
 * GetEmitter pick from these fields, and Dispose frees all of them.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    [ShaderCollection("Particles : depth emitter", SchaderCollectionStorage.PreferShared)]
    public class DepthEmitterShaders : IDisposable
    {
        [ShaderDescriptor("/fx/particles/emitters//WorldTextureFilter.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderMacro("FILTER_TEXTURE_TYPE", "0")] // uint
        [ShaderEnumMacroRange("INDEX_FILTER_MODE", typeof(MaskComparer))]
        [ShaderBoolMacro("ENABLE_COLOR_TEXTURE", ShaderBoolMacro.Mode.ZeroOne)]
        ComputeShaderResource[] filter_uint;


        [ShaderDescriptor("/fx/particles/emitters//WorldTextureFilter.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderMacro("FILTER_TEXTURE_TYPE", "1")] // unorm
        [ShaderEnumMacroRange("INDEX_FILTER_MODE", typeof(MaskComparer))]
        [ShaderBoolMacro("ENABLE_COLOR_TEXTURE", ShaderBoolMacro.Mode.ZeroOne)]
        ComputeShaderResource[] filter_unorm;

        [ShaderDescriptor("/fx/particles/emitters//SetEmitterCount.fx", "CS", ShaderByteCodeType.ComputeShader)]
        ComputeShaderResource setemittercount;

        [ShaderDescriptor("/fx/particles/emitters//UniformBufferEmitter.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderMacro("EMIT_COLOR_BUFFER", "1")]
        [ShaderMacro("USE_RANDOM_INDEX", "1")]
        [ShaderMacro("PARTICLE_ENABLE_COLOR", "1")]
        [ShaderMacro("COUNT_MODE_RAW", "1")]
        [ShaderBoolMacro("PARTICLE_ENABLE_EMITTERID", ShaderBoolMacro.Mode.ZeroOne)]
        [ShaderBoolMacro("PARTICLE_ENABLE_INITIALPOSITION", ShaderBoolMacro.Mode.ZeroOne)]
        ComputeShaderResource[] emitter;

        /// <summary>
        /// GetFilter uses the integer values directly in its index, so they must stay 0 to 4 and in
        /// this order.
        /// </summary>
        public enum MaskComparer
        {
            None = 0,
            Equals = 1,
            NotEquals = 2,
            GreaterThan = 3,
            LessThan = 4,
        }

        public ComputeShaderResource GetFilter(MaskComparer comparer, bool enableColor, bool isNormalized)
        {
            // Each comparer has two slots and color adds one. For example, GreaterThan (3) with
            // color gives 3 * 2 + 1 = 7, and the five comparers span indices 0 to 9.
            int index = (int)comparer * 2;
            if(enableColor) index++;

            // isNormalized only picks the array; the index is computed the same way for both.
            return isNormalized ? filter_unorm[index] : filter_uint[index];
        }

        public ComputeShaderResource GetEmitCountBuilder()
        {
            return setemittercount;
        }

        public ComputeShaderResource GetEmitter(bool allowInitial, bool emitterID)
        {
            // emitterID adds 2 and allowInitial adds 1, so indices run 0 to 3, and both flags true
            // gives 3.
            int index = 0;
            if (emitterID) index += 2;
            if(allowInitial) index ++;
            return emitter[index];
        }

        public void Dispose()
        {
            Utilities.SafeDisposeAll(emitter);
            Utilities.SafeDisposeAll(filter_uint);
            Utilities.SafeDisposeAll(filter_unorm);
            Utilities.SafeDispose(ref setemittercount);
        }
    }
}
