/*
 * Groups the compute shaders for emitting particles from a texture: a TextureFilter shader, a
 * shader that sets the emit count, and UniformBufferEmitter variants. The getters return the
 * instances held here. Dispose releases those instances, so callers must not use them after this
 * object is disposed.
 */
using SeldaVik.Core.Graphics ;
using SeldaVik.Core ;
using SeldaVik.Graphics.Direct3D11 ;
using SharpDX.Direct3D11 ;
using SharpDX.Mathematics ;
using SharpDX ;
using SharpDX.DXGI ;
using Utilities = SeldaVik.Core.Utilities ;

namespace SeldaVik.Graphics.Direct3D11.Particles {
   
	[ ShaderCollection("Particles : texture emitter", SchaderCollectionStorage.Default) ]
	public class TextureEmitterShaders : System.IDisposable {

		#region "Shader Stuff"

		[ ShaderDescriptor( "/fx/particles/emitters//TextureFilter.fx" , "CS" , ShaderByteCodeType.ComputeShader ) ] ComputeShaderResource filter;
		[ ShaderDescriptor( "/fx/particles/emitters//SetEmitterCount.fx" , "CS" , ShaderByteCodeType.ComputeShader ) ] ComputeShaderResource setemittercount;
		/// <summary>
		/// Every macro except emitter id and initial position is fixed, so only those two produce
		/// variants.
		/// </summary>
		[ ShaderDescriptor( "/fx/particles/emitters//UniformBufferEmitter.fx" , "CS" , ShaderByteCodeType.ComputeShader ) 
		, ShaderBoolMacro( "PARTICLE_ENABLE_EMITTERID" , ShaderBoolMacro.Mode.Define )
		, ShaderBoolMacro( "PARTICLE_ENABLE_INITIALPOSITION" , ShaderBoolMacro.Mode.Define )
		, ShaderMacro( "PARTICLE_ENABLE_COLOR" , "1" )
		, ShaderMacro( "COUNT_MODE_RAW" , "1" )
		, ShaderMacro( "EMIT_COLOR_BUFFER" , "1" )
		, ShaderMacro( "USE_RANDOM_INDEX" , "1" )
		] ComputeShaderResource[] emitter;

		#endregion


		public ComputeShaderResource GetFilter() => filter;
		public ComputeShaderResource GetEmitCountBuilder() => setemittercount;
		/// <summary>
		/// emitterID adds 2 and allowInitial 1, so both set reads index 3 and neither reads 0.
		/// </summary>
		public ComputeShaderResource GetEmitter( bool allowInitial , bool emitterID ) {
			int idx = 0;
			if ( emitterID ) idx += 2;
			if ( allowInitial ) idx += 1;

			return this.emitter[ idx ];
		}	

		public void Dispose() {
			Utilities.SafeDisposeAll( emitter );
			Utilities.SafeDispose( ref filter );
			Utilities.SafeDispose( ref setemittercount );
		}
	}

}
