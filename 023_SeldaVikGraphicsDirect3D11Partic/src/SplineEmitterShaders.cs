/*
 * Holds two sets of SplineEmitter.fx compute shader variants, the second compiled with
 * PARTICLE_UV_PER_SPLINE set to 1. GetEmitter and GetEmitterPerSpline build the same three-bit
 * index and read from their respective arrays, and Dispose releases both.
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
   
	[ ShaderCollection("Particles : spline emitter", SchaderCollectionStorage.Default) ]
	public class SplineEmitterShaders : System.IDisposable {

		/// <summary>
		/// Three bool macros produce the variants, and their listed order matches the weights 4, 2
		/// and 1 that the getters use.
		/// </summary>
		[ ShaderDescriptor( "/fx/particles/emitters//SplineEmitter.fx" , "CS" , ShaderByteCodeType.ComputeShader ) 
		, ShaderBoolMacro( "PARTICLE_ENABLE_EMITTERID" , ShaderBoolMacro.Mode.Define )
		, ShaderBoolMacro( "PARTICLE_ENABLE_INITIALPOSITION" , ShaderBoolMacro.Mode.Define )
		, ShaderBoolMacro( "PARTICLE_ENABLE_COLOR" , ShaderBoolMacro.Mode.Define )
		] ComputeShaderResource[] emit;

		[ ShaderDescriptor( "/fx/particles/emitters//SplineEmitter.fx" , "CS" , ShaderByteCodeType.ComputeShader ) 
		, ShaderMacro( "PARTICLE_UV_PER_SPLINE" , "1" )
		, ShaderBoolMacro( "PARTICLE_ENABLE_EMITTERID" , ShaderBoolMacro.Mode.Define )
		, ShaderBoolMacro( "PARTICLE_ENABLE_INITIALPOSITION" , ShaderBoolMacro.Mode.Define )
		, ShaderBoolMacro( "PARTICLE_ENABLE_COLOR" , ShaderBoolMacro.Mode.Define )
		] ComputeShaderResource[] emitperspline;

		/// <summary>
		/// emitterID adds 4, initial 2 and color 1, so initial with color selects index 2 + 1 = 3.
		/// </summary>
		public ComputeShaderResource GetEmitter( bool initial , bool color , bool emitterID ) {
			int idx = 0;
			if ( emitterID ) idx += 4;
			if ( initial ) idx += 2;
			if ( color ) idx += 1;

			return this.emit[ idx ];
		}
			
		/// <summary>
		/// Uses the same index as GetEmitter, so switching to the per-spline set keeps each flag's
		/// meaning.
		/// </summary>
		public ComputeShaderResource GetEmitterPerSpline( bool initial , bool color , bool emitterID ) {
			int idx = 0;
			if ( emitterID ) idx += 4;
			if ( initial ) idx += 2;
			if ( color ) idx += 1;

			return this.emitperspline[ idx ];
		}	

		public void Dispose() {
			Utilities.SafeDisposeAll( emit );
			Utilities.SafeDisposeAll( emitperspline );
		}
	}

}
