/*
 * Holds the compiled shader variants for emitting particles from rendered geometry: one vertex
 * shader array, plus three pixel shader arrays that differ in the MODEL_HAS_TEXCOORD and
 * PARTICLE_ENABLE_COLOR macros. GetEmitter turns its flags into array indices. It pairs the chosen
 * vertex and pixel shaders into a pipeline state and hands back that vertex variant's binding
 * context. Dispose releases every array.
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
   
	[ ShaderCollection("Particles : geometry pixel emitter", SchaderCollectionStorage.Default) ]
	public class GeometryPixelEmitterShaders : System.IDisposable {

		/// <summary>
		/// Variants differ only in whether MODEL_HAS_TEXCOORD is defined; GetEmitter reads index 1
		/// when fetchTexture is set and 0 otherwise.
		/// </summary>
		[ ShaderDescriptor( "/fx/particles/emitters//GeometryPixelEmitter.fx" , "VS" , ShaderByteCodeType.VertexShader )
		, ShaderBoolMacro( "MODEL_HAS_TEXCOORD" , ShaderBoolMacro.Mode.Define )
		] VertexShaderWithBindingContext[] vertexFetch;

		/// <summary>
		/// The three pixel arrays share the same three bool macros, listed as normals, emitter id
		/// and initial position, which matches the weights 4, 2 and 1 that GetEmitter uses.
		/// </summary>
		[ ShaderDescriptor( "/fx/particles/emitters//GeometryPixelEmitter.fx" , "PS" , ShaderByteCodeType.PixelShader )
		, ShaderMacro( "MODEL_HAS_TEXCOORD" , "0" )
		, ShaderMacro( "PARTICLE_ENABLE_COLOR" , "0" )
		, ShaderBoolMacro( "PARTICLE_ENABLE_NORMALS" , ShaderBoolMacro.Mode.Define )
		, ShaderBoolMacro( "PARTICLE_ENABLE_EMITTERID" , ShaderBoolMacro.Mode.Define )
		, ShaderBoolMacro( "PARTICLE_ENABLE_INITIALPOSITION" , ShaderBoolMacro.Mode.Define )
		] PixelShaderResource[] noColor;

		[ ShaderDescriptor( "/fx/particles/emitters//GeometryPixelEmitter.fx" , "PS" , ShaderByteCodeType.PixelShader )
		, ShaderMacro( "MODEL_HAS_TEXCOORD" , "0" )
		, ShaderMacro( "PARTICLE_ENABLE_COLOR" , "1" )
		, ShaderBoolMacro( "PARTICLE_ENABLE_NORMALS" , ShaderBoolMacro.Mode.Define )
		, ShaderBoolMacro( "PARTICLE_ENABLE_EMITTERID" , ShaderBoolMacro.Mode.Define )
		, ShaderBoolMacro( "PARTICLE_ENABLE_INITIALPOSITION" , ShaderBoolMacro.Mode.Define )
		] PixelShaderResource[] constantColor;

		[ ShaderDescriptor( "/fx/particles/emitters//GeometryPixelEmitter.fx" , "PS" , ShaderByteCodeType.PixelShader )
		, ShaderMacro( "MODEL_HAS_TEXCOORD" , "1" )
		, ShaderMacro( "PARTICLE_ENABLE_COLOR" , "1" )
		, ShaderBoolMacro( "PARTICLE_ENABLE_NORMALS" , ShaderBoolMacro.Mode.Define )
		, ShaderBoolMacro( "PARTICLE_ENABLE_EMITTERID" , ShaderBoolMacro.Mode.Define )
		, ShaderBoolMacro( "PARTICLE_ENABLE_INITIALPOSITION" , ShaderBoolMacro.Mode.Define )
		] PixelShaderResource[] textureColor;

		/// <summary>
		/// The pixel index is a bit pattern over writeNormals, emitterID and initial, so
		/// writeNormals with initial and no emitterID gives 4 + 1 = 5. Texture fetch takes
		/// precedence: with fetchTexture set, the textured variants are used whatever color is, and
		/// color alone picks the constant-color set.
		/// </summary>
		public PipelineState GetEmitter( bool initial , bool color , bool readnormals , bool writeNormals , bool fetchTexture , bool emitterID , out GeometryBindingContext bindingContext ) {
			int idx = 0;
			if ( writeNormals ) idx += 4;
			if ( emitterID ) idx += 2;
			if ( initial ) idx += 1;

			int vsIdx = 0;
			if ( fetchTexture ) vsIdx += 1;
			var vs = this.vertexFetch[ vsIdx ];

			var psc = noColor;
			if( fetchTexture )
				psc = textureColor;
			else if ( color )
				psc = constantColor;

			// The binding context is taken from the same vertex variant whose shader goes into the
			// returned state, so the two always match.
			bindingContext = vs.BindingContext;
			return PipelineState.VSPS( vs.VertexShader , psc[ idx ] );
		}

		/// <summary>
		/// Releases the vertex array and all three pixel arrays.
		/// </summary>
		public void Dispose() {
			Utilities.SafeDisposeAll( vertexFetch );
			Utilities.SafeDisposeAll( noColor );
			Utilities.SafeDisposeAll( constantColor );
			Utilities.SafeDisposeAll( textureColor );
		}
	}

}
