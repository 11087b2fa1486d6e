/*
 * Supplies ScreenSpaceEmitter.fx compute shader variants for five independent features. GetEmitter
 * picks one with a five-bit index, and Dispose releases them.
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
   
	[ ShaderCollection("Particles : screen space emitter", SchaderCollectionStorage.Default) ]
	public class ScreenSpaceEmitterShaders : System.IDisposable {

		[ ShaderDescriptor( "/fx/particles/emitters//ScreenSpaceEmitter.fx" , "CS" , ShaderByteCodeType.ComputeShader ) 
		, ShaderBoolMacro( "PARTICLE_ENABLE_EMITTERID" , ShaderBoolMacro.Mode.Define )
		, ShaderBoolMacro( "PARTICLE_ENABLE_COLOR" , ShaderBoolMacro.Mode.Define )
		, ShaderBoolMacro( "PARTICLE_ENABLE_NORMALS" , ShaderBoolMacro.Mode.Define )
		, ShaderBoolMacro( "PARTICLE_ENABLE_INITIALPOSITION" , ShaderBoolMacro.Mode.Define )
		, ShaderBoolMacro( "PARTICLE_ENABLE_CUSTOM" , ShaderBoolMacro.Mode.Define )
		] ComputeShaderResource[] emitter; 

		/// <summary>
		/// Weights follow the bool macro order on emitter: emitterID 16, color 8, normal 4,
		/// allowInitial 2, custom 1. Color with allowInitial, for instance, gives 8 + 2 = 10.
		/// </summary>
		public ComputeShaderResource GetEmitter( bool allowInitial , bool emitterID , bool enableColor , bool normal , bool custom ) {
			int idx = 0;
			if ( emitterID ) idx += 16;
			if ( enableColor ) idx += 8;
			if ( normal ) idx += 4;
			if ( allowInitial ) idx += 2;
			if ( custom ) idx += 1;

			return this.emitter[ idx ];
		}

		public void Dispose() {
			Utilities.SafeDisposeAll( emitter );
		}
	}

}
