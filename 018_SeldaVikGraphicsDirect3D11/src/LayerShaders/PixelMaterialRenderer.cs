/*
 * Turns a compiled pixel shader into a pixel material that a graph node publishes as its own
 * output. The constructor creates the shader, builds a reflector for its pixel-stage resources,
 * and derives fixed material options from the semantics the shader reads and writes. The renderer
 * calls Prepare to bind the reflected inputs before drawing and Clean to detach them afterwards.
 * GetPixelShader and GetMaterialOptions ignore their arguments and return the same shader and
 * options for every phase and vertex source.
 */
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.RenderPipeline;
using SeldaVik.Core.D3DCompiler.Reflection;
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct3D11.Effects;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SeldaVik.Runtime.Graph;
using SharpDX.D3DCompiler;
using System;
using System.Linq;
using SeldaVik.Runtime;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Core.Graphics.Lights;

namespace SeldaVik.Graphics.Direct3D11.LayerShaders
{
    public class PixelMaterialRenderer : IDirect3D11PixelMaterial, IDisposable
    {
        readonly Direct3D11GraphicsDevice graphicsDevice;
        readonly IRootNodeContainer container;

        IDataSink<bool> enabled;
        IDataSource<IDirect3D11PixelMaterial> output;

        ShaderInputReflector inputReflector;

        PixelShaderResource pixelShader;

        PixelMaterialOptions materialOptions;

        public bool Enabled => enabled.Value;

        public PixelMaterialRenderer(Direct3D11GraphicsDevice graphicsDevice, IRootNodeContainer container, byte[] shaderByteCode)
        {
            this.container = container;
            this.graphicsDevice = graphicsDevice;
            this.container = container;

            this.enabled = container.CreateDataSink(new PropertyMetadata("Enabled", 0), true);
            this.output = container.CreateDataSource<IDirect3D11PixelMaterial>(new PropertyMetadata("Output", 0));

            this.output.Value = this;

            this.pixelShader = this.graphicsDevice.ResourceFactory.CreatePixelShader(new ShaderByteCode(ShaderByteCodeType.PixelShader, shaderByteCode));

            // Reflects the byte code once for resource binding, then separately through a
            // ShaderReflection object that is disposed as soon as the input and output semantics
            // have been read.
            var reflection = ShaderReflectionBuilder.ReflectShaderBytecode(shaderByteCode);

            var sr = new ShaderReflection(shaderByteCode);
            var inputSemantics = ShaderReflectionBuilder.ReflectShaderFunctionInputSemantics(sr);
            var outputSemantics = ShaderReflectionBuilder.ReflectShaderFunctionOutputSemantics(sr);
            sr.Dispose();

            // Flat normals, clipping and the simple shading model are fixed. Each vertex feature
            // is Required only when the shader declares the matching input semantic. For example,
            // a shader reading NORMAL and TEXCOORD gets NormalVector and TextureCoordinates
            // Required, and every other feature Disabled. Tangent space is required if either
            // TANGENT or BINORMAL is present.
            this.materialOptions = new PixelMaterialOptions()
            {
                FlatNormalsEnabled = false,
                PerformsClipping = false,
                ShadingModel = ShadingModel.Simple,

                NormalVector = inputSemantics.Contains("NORMAL") ? FeatureRequirement.Required : FeatureRequirement.Disabled,
                WorldPosition = inputSemantics.Contains("POSITIONWORLD") ? FeatureRequirement.Required : FeatureRequirement.Disabled,
                TangentSpace = (inputSemantics.Contains("TANGENT") || inputSemantics.Contains("BINORMAL")) ? FeatureRequirement.Required : FeatureRequirement.Disabled,
                TextureCoordinates = inputSemantics.Contains("TEXCOORD") ? FeatureRequirement.Required : FeatureRequirement.Disabled,
                VertexColor = inputSemantics.Contains("COLOR") ? FeatureRequirement.Required : FeatureRequirement.Disabled,
                ObjectId = inputSemantics.Contains("OBJECTID") ? FeatureRequirement.Required : FeatureRequirement.Disabled,
                MaterialId = inputSemantics.Contains("MATERIALID") ? FeatureRequirement.Required : FeatureRequirement.Disabled,
                WritesCustomDepth = outputSemantics.Contains("SV_Depth")
            };

            // Bound to the pixel stage only, so resources are set for the pixel shader and not for
            // other stages.
            this.inputReflector = new ShaderInputReflector(this.graphicsDevice, container, new PixelMaterialReflectionPredicate(), reflection, ResourceBindingStageFlags.Pixel);
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref inputReflector);
            Utilities.SafeDispose(ref pixelShader);
        }

        /// <summary>
        /// Returns the single shader no matter which vertex layout or render phase is asked for, so
        /// the material options must already describe every input the shader needs.
        /// </summary>
        public PixelShaderResource GetPixelShader(ref VertexSourceResult vertexSourceResult, RenderPhaseType renderPhase)
        {
            return pixelShader;
        }

        public void Prepare(RenderLayerContext layerContext)
        {
            var graphicsContext = layerContext.GraphicsContext;
            // Must be paired with Clean on the same context so the bound resources are detached
            // after the layer draws.
            inputReflector.Apply(graphicsContext);
        }

        public void Clean(RenderLayerContext layerContext)
        {
            var graphicsContext = layerContext.GraphicsContext;
            inputReflector.Detach(graphicsContext);
        }

        public PixelMaterialOptions GetMaterialOptions(RenderPhaseType renderPhase)
        {
            return materialOptions;
        }
    }
}
