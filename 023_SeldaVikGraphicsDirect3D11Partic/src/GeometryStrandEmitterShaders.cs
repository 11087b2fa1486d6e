/*
 * Provides compute shader variants of GeometryStrandEmitter.fx, all compiled with
 * MODEL_HAS_NORMALS set to 1. The second array also sets MODEL_HAS_TEXCOORD and fixes color on.
 * Each getter maps its flags to an index into one array, and Dispose releases both.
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
   
	[ ShaderCollection("Particles : geometry strand emitter", SchaderCollectionStorage.Default) ]
	public class GeometryStrandEmitterShaders : System.IDisposable {

		#region "Shader Stuff"

		[ ShaderDescriptor( "/fx/particles/emitters//GeometryStrandEmitter.fx" , "CS" , ShaderByteCodeType.ComputeShader ) 
		, ShaderMacro( "MODEL_HAS_NORMALS" , "1" )
		, ShaderBoolMacro( "PARTICLE_ENABLE_EMITTERID" , ShaderBoolMacro.Mode.Define )
		, ShaderBoolMacro( "PARTICLE_ENABLE_COLOR" , ShaderBoolMacro.Mode.Define )
		, ShaderBoolMacro( "PARTICLE_ENABLE_INITIALPOSITION" , ShaderBoolMacro.Mode.Define )
		, ShaderBoolMacro( "PARTICLE_ENABLE_MASS" , ShaderBoolMacro.Mode.Define )
		, ShaderBoolMacro( "RANDOMIZE_INDEX" , ShaderBoolMacro.Mode.Define )
		] ComputeShaderResource[] normalsFetch;

		/// <summary>
		/// Color is fixed to 1 here, so this array has no color bit and is indexed by four flags
		/// instead of five.
		/// </summary>
		[ ShaderDescriptor( "/fx/particles/emitters//GeometryStrandEmitter.fx" , "CS" , ShaderByteCodeType.ComputeShader ) 
		, ShaderMacro( "MODEL_HAS_NORMALS" , "1" )
		, ShaderMacro( "MODEL_HAS_TEXCOORD" , "1" )
		, ShaderMacro( "PARTICLE_ENABLE_COLOR" , "1" )
		, ShaderBoolMacro( "PARTICLE_ENABLE_EMITTERID" , ShaderBoolMacro.Mode.Define )
		, ShaderBoolMacro( "PARTICLE_ENABLE_INITIALPOSITION" , ShaderBoolMacro.Mode.Define )
		, ShaderBoolMacro( "PARTICLE_ENABLE_MASS" , ShaderBoolMacro.Mode.Define )
		, ShaderBoolMacro( "RANDOMIZE_INDEX" , ShaderBoolMacro.Mode.Define )
		] ComputeShaderResource[] normalsTextureFetch;

		#endregion


		/// <summary>
		/// Index bits follow the bool macro order on normalsTextureFetch: emitterID 8, initial 4,
		/// mass 2, randomize 1. Initial and mass alone give 4 + 2 = 6.
		/// </summary>
		public ComputeShaderResource GetEmitterFetchTexture( bool initial , bool emitterID , bool mass , bool randomize ) {
			int idx = 0;
			if ( emitterID ) idx += 8;
			if ( initial ) idx += 4;
			if ( mass ) idx += 2;
			if ( randomize ) idx += 1;

			return normalsTextureFetch[ idx ];
		}
		/// <summary>
		/// Same scheme, but color is added at weight 8, which pushes emitterID up to 16; emitterID
		/// with randomize gives 16 + 1 = 17.
		/// </summary>
		public ComputeShaderResource GetEmitter( bool initial , bool color , bool mass , bool emitterID , bool randomize ) {
			int idx = 0;
			if ( emitterID ) idx += 16;
			if ( color ) idx += 8;
			if ( initial ) idx += 4;
			if ( mass ) idx += 2;
			if ( randomize ) idx += 1;

			return normalsFetch[ idx ];
		}

		public void Dispose() {
			Utilities.SafeDisposeAll( normalsFetch );
			Utilities.SafeDisposeAll( normalsTextureFetch );
		}
	}

}
