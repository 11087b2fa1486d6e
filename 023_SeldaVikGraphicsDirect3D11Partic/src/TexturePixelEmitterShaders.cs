/*
 * Wraps TexturePixelEmitter.fx compute variants, all compiled with color on, and selects one by
 * two flags.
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
   
	[ ShaderCollection("Particles : texture pixel emitter", SchaderCollectionStorage.Default) ]
	public class TexturePixelEmitterShaders : System.IDisposable {

		[ ShaderDescriptor( "/fx/particles/emitters//TexturePixelEmitter.fx" , "CS" , ShaderByteCodeType.ComputeShader ) 
		, ShaderMacro( "PARTICLE_ENABLE_COLOR" , "1" )
		, ShaderBoolMacro( "PARTICLE_ENABLE_EMITTERID" , ShaderBoolMacro.Mode.Define )
		, ShaderBoolMacro( "PARTICLE_ENABLE_INITIALPOSITION" , ShaderBoolMacro.Mode.Define )
		] ComputeShaderResource[] cs;

		/// <summary>
		/// Index bits follow the bool macro order, emitterID 2 and initial 1, so initial alone
		/// gives 1.
		/// </summary>
		public ComputeShaderResource GetEmitter( bool initial , bool emitterID) {
			int idx = 0;
			if ( emitterID ) idx += 2;
			if ( initial ) idx += 1;

			return this.cs[ idx ];
		}	

		public void Dispose() {
			Utilities.SafeDisposeAll( cs );
		}
	}

}
