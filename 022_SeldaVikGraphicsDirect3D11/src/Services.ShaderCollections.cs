/*
 * Holds collections of precompiled shader variants for sprite rendering. Each field is an array of
 * variants of one effect entry point; its attributes name the file, the entry point, the fixed
 * macros and the boolean macros that vary between entries. Each Get method picks one array from a
 * texture choice or a slice mode, turns its boolean flags into a binary index with fixed weights,
 * and returns that entry. Dispose on each class disposes all the arrays it holds.
 * GeometrySpriteSource requests SpriteShadersVS_GeometrySource from the device's shader collection
 * factory and releases it when it is disposed.
 */
using System;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// Pixel shaders for flat sprites used in most renderers.
    /// </summary>
    [SeldaVik.Core.Graphics.ShaderCollection("Flat spirte pixel shaders", SeldaVik.Core.Graphics.SchaderCollectionStorage.PreferShared)]
    public sealed class SpriteShadersPS : IDisposable
    {
        /// <summary>
        /// Prefix shared by the pixel shader descriptors below; each descriptor appends its effect
        /// file name to it.
        /// </summary>
        const string basePS = "/fx/base/PS/";

        /// <summary>
        /// No texture macro is set, so these variants take color only from input; GetPixelShader
        /// reads indices 0 to 3 here, so four entries are needed.
        /// </summary>
        [SeldaVik.Core.Graphics.ShaderDescriptor(basePS+"/Sprites3d.fx", "PS", SeldaVik.Core.Graphics.ShaderByteCodeType.PixelShader)]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_INPUT_COLOR", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_ALPHACLIP", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        PixelShaderResource[] ps_solidcolor;

        /// <summary>
        /// ENABLE_TEXTURE is fixed to 1 for all entries; only input color and alpha clip vary, as
        /// in the other two arrays.
        /// </summary>
        [SeldaVik.Core.Graphics.ShaderDescriptor(basePS + "/Sprites3d.fx", "PS", SeldaVik.Core.Graphics.ShaderByteCodeType.PixelShader)]
        [SeldaVik.Core.Graphics.ShaderMacro("ENABLE_TEXTURE", "1")]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_INPUT_COLOR", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_ALPHACLIP", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        PixelShaderResource[] ps_texture;
        
        /// <summary>
        /// Same two varying macros with ENABLE_TEXTURE_ARRAY fixed, so this array is also read at
        /// indices 0 to 3.
        /// </summary>
        [SeldaVik.Core.Graphics.ShaderDescriptor(basePS + "/Sprites3d.fx", "PS", SeldaVik.Core.Graphics.ShaderByteCodeType.PixelShader)]
        [SeldaVik.Core.Graphics.ShaderMacro("ENABLE_TEXTURE_ARRAY", "1")]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_INPUT_COLOR", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_ALPHACLIP", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        PixelShaderResource[] ps_texture_array;

        /// <summary>
        /// The texture flags pick the array and are not index bits; useTextureArray wins when both
        /// texture flags are set. Example: inputColor true and alphaClip false give index 2 + 0 = 2
        /// in the chosen array.
        /// </summary>
        public PixelShaderResource GetPixelShader(bool inputColor, bool useTexture, bool useTextureArray, bool alphaClip)
        {
            PixelShaderResource[] choice;

            if(useTextureArray) choice = ps_texture_array;
            else if (useTexture) choice = ps_texture;
            else choice = ps_solidcolor;

            int idx = 0;
            if (inputColor) idx += 2;
            if (alphaClip) idx += 1;

            return choice[idx];
        }

        /// <summary>
        /// Disposes the three arrays in turn; callers must not use a returned shader after this.
        /// </summary>
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDisposeAll(ps_solidcolor);
            SeldaVik.Core.Utilities.SafeDisposeAll(ps_texture);
            SeldaVik.Core.Utilities.SafeDisposeAll(ps_texture_array);
        }
    }

    /// <summary>
    /// Pixel shaders for flat sprites that are used in deferred renderer.
    /// </summary>
    [SeldaVik.Core.Graphics.ShaderCollection("Sprites to gbuffers", SeldaVik.Core.Graphics.SchaderCollectionStorage.PreferShared)]
    public sealed class SpriteShadersPSGBuffers : IDisposable
    {
        /// <summary>
        /// The deferred variants use the SpritesSimpleShading effect rather than the flat sprite
        /// effect.
        /// </summary>
        const string basePS = "/fx/scene/materials/";

        /// <summary>
        /// RENDER_PATH is fixed to 2 on all three arrays; three boolean macros vary, so indices run
        /// from 0 to 7.
        /// </summary>
        [SeldaVik.Core.Graphics.ShaderDescriptor(basePS + "/SpritesSimpleShading.fx", "PS", SeldaVik.Core.Graphics.ShaderByteCodeType.PixelShader)]
        [SeldaVik.Core.Graphics.ShaderMacro("RENDER_PATH","2")]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_INPUT_COLOR", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_ALPHACLIP", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_INPUT_NORMAL", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        PixelShaderResource[] ps_solidcolor;

        /// <summary>
        /// Adds ENABLE_TEXTURE to the gbuffer variants; the index layout is the same as for
        /// ps_solidcolor.
        /// </summary>
        [SeldaVik.Core.Graphics.ShaderDescriptor(basePS + "/SpritesSimpleShading.fx", "PS", SeldaVik.Core.Graphics.ShaderByteCodeType.PixelShader)]
        [SeldaVik.Core.Graphics.ShaderMacro("ENABLE_TEXTURE", "1")]
        [SeldaVik.Core.Graphics.ShaderMacro("RENDER_PATH", "2")]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_INPUT_COLOR", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_ALPHACLIP", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_INPUT_NORMAL", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        PixelShaderResource[] ps_texture;

        /// <summary>
        /// Texture array variant of the gbuffer shaders, also read at indices 0 to 7.
        /// </summary>
        [SeldaVik.Core.Graphics.ShaderDescriptor(basePS + "/SpritesSimpleShading.fx", "PS", SeldaVik.Core.Graphics.ShaderByteCodeType.PixelShader)]
        [SeldaVik.Core.Graphics.ShaderMacro("ENABLE_TEXTURE_ARRAY", "1")]
        [SeldaVik.Core.Graphics.ShaderMacro("RENDER_PATH", "2")]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_INPUT_COLOR", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_ALPHACLIP", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_INPUT_NORMAL", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        PixelShaderResource[] ps_texture_array;

        /// <summary>
        /// Weights are inputColor 4, alphaClip 2 and passNormals 1. Example: input color with
        /// normals but no clipping gives 4 + 0 + 1 = 5, so the array needs eight entries.
        /// </summary>
        public PixelShaderResource GetPixelShader(bool inputColor, bool useTexture, bool useTextureArray, bool alphaClip, bool passNormals)
        {
            PixelShaderResource[] choice;

            if (useTextureArray) choice = ps_texture_array;
            else if (useTexture) choice = ps_texture;
            else choice = ps_solidcolor;

            int idx = 0;
            if (inputColor) idx += 4;
            if (alphaClip) idx += 2;
            if (passNormals) idx += 1;

            return choice[idx];
        }

        /// <summary>
        /// Disposes every gbuffer variant array held by this collection.
        /// </summary>
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDisposeAll(ps_solidcolor);
            SeldaVik.Core.Utilities.SafeDisposeAll(ps_texture);
            SeldaVik.Core.Utilities.SafeDisposeAll(ps_texture_array);
        }
    }

    /// <summary>
    /// Pixel shaders for flat sprites that have simple shading and optional fog applied.
    /// </summary>
    [SeldaVik.Core.Graphics.ShaderCollection("Sprites with simple shading", SeldaVik.Core.Graphics.SchaderCollectionStorage.PreferShared)]
    public sealed class SpriteShadersPSShading : IDisposable
    {
        /// <summary>
        /// Shares the SpritesSimpleShading effect with the gbuffer collection but sets no
        /// RENDER_PATH macro, and it adds fog as a fourth varying flag.
        /// </summary>
        const string basePS = "/fx/scene/materials/";

        /// <summary>
        /// Four boolean macros vary, so GetPixelShader can read any index from 0 to 15 in this
        /// array.
        /// </summary>
        [SeldaVik.Core.Graphics.ShaderDescriptor(basePS+"/SpritesSimpleShading.fx", "PS", SeldaVik.Core.Graphics.ShaderByteCodeType.PixelShader)]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_FOG", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_INPUT_COLOR", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_ALPHACLIP", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_INPUT_NORMAL", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        PixelShaderResource[] ps_solidcolor;
        
        /// <summary>
        /// Textured variant with the same 16-entry fog, color, clip and normal layout.
        /// </summary>
        [SeldaVik.Core.Graphics.ShaderDescriptor(basePS + "/SpritesSimpleShading.fx", "PS", SeldaVik.Core.Graphics.ShaderByteCodeType.PixelShader)]
        [SeldaVik.Core.Graphics.ShaderMacro("ENABLE_TEXTURE", "1")]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_FOG", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_INPUT_COLOR", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_ALPHACLIP", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_INPUT_NORMAL", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        PixelShaderResource[] ps_texture;

        /// <summary>
        /// Texture array variant with the same 16-entry layout.
        /// </summary>
        [SeldaVik.Core.Graphics.ShaderDescriptor(basePS + "/SpritesSimpleShading.fx", "PS", SeldaVik.Core.Graphics.ShaderByteCodeType.PixelShader)]
        [SeldaVik.Core.Graphics.ShaderMacro("ENABLE_TEXTURE_ARRAY", "1")]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_FOG", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_INPUT_COLOR", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_ALPHACLIP", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_INPUT_NORMAL", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        PixelShaderResource[] ps_texture_array;

        /// <summary>
        /// enableFog has the highest weight, 8, so all fogged variants sit in the upper half.
        /// Example: fog and alpha clip only give 8 + 2 = 10; all four flags give 15.
        /// </summary>
        public PixelShaderResource GetPixelShader(bool enableFog ,bool inputColor, bool useTexture, bool useTextureArray, bool alphaClip, bool passNormals)
        {
            PixelShaderResource[] choice;

            if (useTextureArray) choice = ps_texture_array;
            else if (useTexture) choice = ps_texture;
            else choice = ps_solidcolor;

            int idx = 0;
            if(enableFog) idx += 8;
            if (inputColor) idx += 4;
            if (alphaClip) idx += 2;
            if (passNormals) idx += 1;

            return choice[idx];
        }

        /// <summary>
        /// Disposes the three shading variant arrays.
        /// </summary>
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDisposeAll(ps_solidcolor);
            SeldaVik.Core.Utilities.SafeDisposeAll(ps_texture);
            SeldaVik.Core.Utilities.SafeDisposeAll(ps_texture_array);
        }
    }
    /// <summary>
    /// Vertex shaders that fetch sprite data from buffers.
    /// </summary>
    [SeldaVik.Core.Graphics.ShaderCollection("Sprite buffers fetch", SeldaVik.Core.Graphics.SchaderCollectionStorage.PreferShared)]
    public sealed class SpriteShadersVS_BufferSource : IDisposable
    {
        /// <summary>
        /// The numeric values match the TEXTURESLICE_OUTPUT_MODE macro fixed on each array below: 0
        /// no slice, 1 vertex id, 2 id buffer, 3 age buffer.
        /// </summary>
        public enum SliceMode
        {
            None = 0,
            VertexId = 1,
            IdBuffer = 2,
            AgeBuffer = 3
        }

        const string baseVS = "/fx/base/VS/";

        /// <summary>
        /// Five boolean macros vary per slice mode, so each of the four arrays is indexed from 0 to
        /// 31.
        /// </summary>
        [SeldaVik.Core.Graphics.ShaderDescriptor(baseVS+"/Sprites3d_BufferSource.fx", "VS", SeldaVik.Core.Graphics.ShaderByteCodeType.VertexShader)]
        [SeldaVik.Core.Graphics.ShaderMacro("TEXTURESLICE_OUTPUT_MODE", "0")]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("FETCH_USE_MODULO", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_NORMAL_BUFFER", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_COLOR_BUFFER", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_SIZE_BUFFER", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_INDEXLOOKUPTABLE_BUFFER", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        VertexShaderResource[] vs_noslice;

        /// <summary>
        /// Slice mode 1 variants, chosen for SliceMode.VertexId.
        /// </summary>
        [SeldaVik.Core.Graphics.ShaderDescriptor(baseVS + "/Sprites3d_BufferSource.fx", "VS", SeldaVik.Core.Graphics.ShaderByteCodeType.VertexShader)]
        [SeldaVik.Core.Graphics.ShaderMacro("TEXTURESLICE_OUTPUT_MODE", "1")]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("FETCH_USE_MODULO", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_NORMAL_BUFFER", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_COLOR_BUFFER", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_SIZE_BUFFER", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_INDEXLOOKUPTABLE_BUFFER", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        VertexShaderResource[] vs_slicevertexid;

        /// <summary>
        /// Slice mode 2 variants, chosen for SliceMode.IdBuffer.
        /// </summary>
        [SeldaVik.Core.Graphics.ShaderDescriptor(baseVS + "/Sprites3d_BufferSource.fx", "VS", SeldaVik.Core.Graphics.ShaderByteCodeType.VertexShader)]
        [SeldaVik.Core.Graphics.ShaderMacro("TEXTURESLICE_OUTPUT_MODE", "2")]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("FETCH_USE_MODULO", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_NORMAL_BUFFER", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_COLOR_BUFFER", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_SIZE_BUFFER", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_INDEXLOOKUPTABLE_BUFFER", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        VertexShaderResource[] vs_slicemanual;

        /// <summary>
        /// Slice mode 3 variants, chosen for SliceMode.AgeBuffer.
        /// </summary>
        [SeldaVik.Core.Graphics.ShaderDescriptor(baseVS + "/Sprites3d_BufferSource.fx", "VS", SeldaVik.Core.Graphics.ShaderByteCodeType.VertexShader)]
        [SeldaVik.Core.Graphics.ShaderMacro("TEXTURESLICE_OUTPUT_MODE", "3")]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("FETCH_USE_MODULO", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_NORMAL_BUFFER", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_COLOR_BUFFER", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_SIZE_BUFFER", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_INDEXLOOKUPTABLE_BUFFER", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        VertexShaderResource[] vs_sliceage;

        /// <summary>
        /// Any slice mode other than the three listed, including None or an undefined cast value,
        /// falls back to vs_noslice. The weights are modulo 16, normal 8, color 4, size 2 and index
        /// lookup 1. Example: modulo, color and index lookup give 16 + 4 + 1 = 21.
        /// </summary>
        public VertexShaderResource GetVertexShader(SliceMode sliceMode, bool useModulo, bool hasNormal, bool hasColor, bool hasSize, bool useIndex)
        {
            VertexShaderResource[] choice = vs_noslice;
            if (sliceMode == SliceMode.VertexId) choice = vs_slicevertexid;
            else if (sliceMode == SliceMode.IdBuffer) choice = vs_slicemanual;
            else if (sliceMode == SliceMode.AgeBuffer) choice = vs_sliceage;

            int idx = 0;
            if (useModulo) idx += 16;
            if (hasNormal) idx += 8;
            if (hasColor) idx += 4;
            if (hasSize) idx += 2;
            if (useIndex) idx += 1;

            return choice[idx];
        }

        /// <summary>
        /// Disposes all four slice mode arrays.
        /// </summary>
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDisposeAll(vs_noslice);
            SeldaVik.Core.Utilities.SafeDisposeAll(vs_slicemanual);
            SeldaVik.Core.Utilities.SafeDisposeAll(vs_slicevertexid);
            SeldaVik.Core.Utilities.SafeDisposeAll(vs_sliceage);
        }
    }

    /// <summary>
    /// Vertex shaders that fetch sprite data from geometry bounded resources.
    /// </summary>
    [SeldaVik.Core.Graphics.ShaderCollection("Sprites geometry fetch", SeldaVik.Core.Graphics.SchaderCollectionStorage.PreferShared)]
    public sealed class SpriteShadersVS_GeometrySource : IDisposable
    {
        /// <summary>
        /// Shared prefix for vertex shader effect paths.
        /// </summary>
        const string baseVS = "/fx/base/VS/";

        /// <summary>
        /// Four boolean macros give indices 0 to 15. Each entry pairs a vertex shader with the
        /// binding context that GeometrySpriteSource passes to TryAttachGeometry.
        /// </summary>
        [SeldaVik.Core.Graphics.ShaderDescriptor(baseVS + "/Sprites3d_GeometrySource.fx", "VS", SeldaVik.Core.Graphics.ShaderByteCodeType.VertexShader)]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_VERTEX_COLOR", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_TEXTURE_COLOR", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_TEXTURE_CUBE", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_VERTEX_NORMAL", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        VertexShaderWithBindingContext[] vs;
        
        /// <summary>
        /// The weight order, color 8, texture 4, cube 2, normal 1, differs from the parameter
        /// order, so callers must pass flags by position carefully. Example: vertex color with a
        /// cube texture gives 8 + 2 = 10.
        /// </summary>
        public VertexShaderWithBindingContext GetVertexShader(bool vertexColor, bool vertexNormal, bool textureColor, bool textureCubeColor)
        {
            int idx = 0;
            if (vertexColor) idx += 8;
            if (textureColor) idx += 4;
            if (textureCubeColor) idx += 2;
            if (vertexNormal) idx += 1;

            return vs[idx];
        }

        /// <summary>
        /// Disposes every geometry-source variant.
        /// </summary>
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDisposeAll(vs);
        }
    }
    /// <summary>
    /// Vertex shaders that fetch geometry directly as sprite buffers without any translation, from GraphicsResource.Buffer_ID buffers or system memory vertex buffers.
    /// </summary>
    [SeldaVik.Core.Graphics.ShaderCollection("Sprites raw buffer fetch", SeldaVik.Core.Graphics.SchaderCollectionStorage.PreferShared)]
    public sealed class SpriteShadersVS_RawBufferSource : IDisposable
    {
        /// <summary>
        /// Manual maps to the array whose TEXTURESLICE_OUTPUT_MODE is 2; VertexId maps to mode 1.
        /// </summary>
        public enum SliceMode
        {
            None = 0,
            VertexId = 1,
            Manual = 2,
        }

        const string baseVS = "/fx/base/VS/";

        /// <summary>
        /// Three boolean macros vary, so each raw-source array is indexed from 0 to 7.
        /// </summary>
        [SeldaVik.Core.Graphics.ShaderDescriptor(baseVS + "/Sprites3d_RawSource.fx", "VS", SeldaVik.Core.Graphics.ShaderByteCodeType.VertexShader)]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_NORMAL_BUFFER", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_COLOR_BUFFER", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_SIZE_BUFFER", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        VertexShaderResource[] vs_noslice;

        /// <summary>
        /// Chosen only for SliceMode.VertexId.
        /// </summary>
        [SeldaVik.Core.Graphics.ShaderDescriptor(baseVS + "/Sprites3d_RawSource.fx", "VS", SeldaVik.Core.Graphics.ShaderByteCodeType.VertexShader)]
        [SeldaVik.Core.Graphics.ShaderMacro("TEXTURESLICE_OUTPUT_MODE", "1")]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_NORMAL_BUFFER", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_COLOR_BUFFER", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_SIZE_BUFFER", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        VertexShaderResource[] vs_slicevertexid;

        /// <summary>
        /// Chosen only for SliceMode.Manual.
        /// </summary>
        [SeldaVik.Core.Graphics.ShaderDescriptor(baseVS + "/Sprites3d_RawSource.fx", "VS", SeldaVik.Core.Graphics.ShaderByteCodeType.VertexShader)]
        [SeldaVik.Core.Graphics.ShaderMacro("TEXTURESLICE_OUTPUT_MODE", "2")]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_NORMAL_BUFFER", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_COLOR_BUFFER", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_SIZE_BUFFER", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        VertexShaderResource[] vs_slicemanual;

        /// <summary>
        /// Unlisted slice modes, None included, use vs_noslice. The weights are normal 4, color 2
        /// and size 1; for example, normal with size gives 4 + 1 = 5.
        /// </summary>
        public VertexShaderResource GetVertexShader(SliceMode sliceMode, bool hasNormal, bool hasColor, bool hasSize)
        {
            VertexShaderResource[] choice = vs_noslice;
            if (sliceMode == SliceMode.VertexId) choice = vs_slicevertexid;
            else if (sliceMode == SliceMode.Manual) choice = vs_slicemanual;

     
            int idx = 0;
            if (hasNormal) idx += 4;
            if (hasColor) idx += 2;
            if (hasSize) idx += 1;

            return choice[idx];
        }

        /// <summary>
        /// Disposes the three raw-source arrays.
        /// </summary>
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDisposeAll(vs_noslice);
            SeldaVik.Core.Utilities.SafeDisposeAll(vs_slicemanual);
            SeldaVik.Core.Utilities.SafeDisposeAll(vs_slicevertexid);
        }
    }

    /// <summary>
    /// Vertex shaders for world map emulation using point list topology.
    /// </summary>
    [SeldaVik.Core.Graphics.ShaderCollection("Sprites world map fetch", SeldaVik.Core.Graphics.SchaderCollectionStorage.PreferShared)]
    public sealed class SpriteShadersVS_WorldMapSource : IDisposable
    {
        const string baseVS = "/fx/base/VS/";

        /// <summary>
        /// One varying macro gives two entries: index 0 without vertex color and index 1 with it.
        /// </summary>
        [SeldaVik.Core.Graphics.ShaderDescriptor(baseVS + "/Sprites3d_WorldMapSource.fx", "VS", SeldaVik.Core.Graphics.ShaderByteCodeType.VertexShader)]
        [SeldaVik.Core.Graphics.ShaderBoolMacro("ENABLE_VERTEX_COLOR", SeldaVik.Core.Graphics.ShaderBoolMacro.Mode.ZeroOne)]
        VertexShaderResource[] vs;

        /// <summary>
        /// The flag maps straight to index 0 or 1; there is no further selection by mode.
        /// </summary>
        public VertexShaderResource GetVertexShader(bool enableColor)
        {
            int idx = enableColor ? 1 : 0;
            return vs[idx];
        }

        /// <summary>
        /// Disposes both world map variants.
        /// </summary>
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDisposeAll(vs);
        }
    }
}
