/*
 * Gathers the compute shaders for emitting particles from sliced geometry: a filter, a shader that
 * sets the emit count, and UniformBufferEmitter variants. Each getter returns the instance held
 * here, which Dispose releases.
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
   
	[ ShaderCollection("Particles : geometry slice emitter", SchaderCollectionStorage.Default) ]
	public class GeometrySliceEmitterShaders : System.IDisposable {

		[ ShaderDescriptor( "/fx/particles/emitters//GeometryFilter.fx" , "CS" , ShaderByteCodeType.ComputeShader )  ] ComputeShader filter;
		[ ShaderDescriptor( "/fx/particles/emitters//SetEmitterCount.fx" , "CS" , ShaderByteCodeType.ComputeShader )  ] ComputeShader setemittercount;

		/// <summary>
		/// Only EMITTERID and INITIALPOSITION vary, because every other macro is fixed, so
		/// GetEmitter indexes this array with two bits.
		/// </summary>
		[ ShaderDescriptor( "/fx/particles/emitters//UniformBufferEmitter.fx" , "CS" , ShaderByteCodeType.ComputeShader ) 
		, ShaderBoolMacro( "PARTICLE_ENABLE_EMITTERID" , ShaderBoolMacro.Mode.Define )
		, ShaderBoolMacro( "PARTICLE_ENABLE_INITIALPOSITION" , ShaderBoolMacro.Mode.Define )
		, ShaderMacro( "PARTICLE_ENABLE_COLOR" , "1" )
		, ShaderMacro( "COUNT_MODE_RAW" , "1" )
		, ShaderMacro( "EMIT_COLOR_BUFFER" , "1" )
		, ShaderMacro( "USE_RANDOM_INDEX" , "1" )
		] ComputeShader[] emitter; 

		public ComputeShader GetFilter() => filter;
		public ComputeShader GetEmitCountBuilder() => setemittercount;
		/// <summary>
		/// emitterID weighs 2 and allowInitial 1, matching the order of the bool macros; with both
		/// set it reads index 3, with neither it reads 0.
		/// </summary>
		public ComputeShader GetEmitter( bool allowInitial , bool emitterID ) {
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
