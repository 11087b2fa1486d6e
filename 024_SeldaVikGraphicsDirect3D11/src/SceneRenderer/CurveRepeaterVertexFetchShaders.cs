/*
 * Picks one curve repeater fetch shader variant from the renderer options and exposes either its
 * vertex shader or its binding context. Both lookups compute the same index, so the shader and the
 * binding context returned for one set of options come from the same array entry.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    [ShaderCollection("Curve repeater geometry fetch", SchaderCollectionStorage.Default)]
    public class CurveRepeaterVertexFetchShaders : IGeometryVertexFetcher, IDisposable
    {
        protected Direct3D11GraphicsDevice graphicsDevice;

        [ShaderDescriptor("/fx/scene/vertexfetch/CurveRepeaterGeometryFetch.fx", "VS", ShaderByteCodeType.VertexShader)]
        [ShaderBoolMacro("ENABLE_TEXCOORD", ShaderBoolMacro.Mode.Both)]
        [ShaderBoolMacro("ENABLE_OBJECT_ID", ShaderBoolMacro.Mode.Both)]
        protected VertexShaderWithBindingContext[] vs;

        public GeometryBindingContext GetBindingContext(GeometryRendererOptions rendererOptions)
        {
            // Texturing adds 2 and object id adds 1. Texturing with object id selects entry 3, and
            // neither selects entry 0, so the array must be ordered to match this.
            int shaderIndex = 0;

            if (rendererOptions.TexturingEnabled)
                shaderIndex += 2;

            if (rendererOptions.ObjectIdEnabled)
                shaderIndex += 1;

            return vs[shaderIndex].BindingContext;
        }

        public VertexShaderResource GetVertexfetcher(GeometryRendererOptions rendererOptions)
        {
            int shaderIndex = 0;

            if (rendererOptions.TexturingEnabled)
                shaderIndex += 2;

            if (rendererOptions.ObjectIdEnabled)
                shaderIndex += 1;

            return vs[shaderIndex].VertexShader;
        }

        public void Dispose()
        {
            Core.Utilities.SafeDisposeAll(vs);
        }
    }
}
