/*
 * Builds a Direct3D 11 vertex source that draws one geometry many times with instancing. Each
 * instance is offset and scaled by parameters held in two constant buffers, and by optional 1D
 * textures and a structured buffer that the vertex stage reads. Self stores the inputs and fills
 * the CPU-side structs. CheckPixelMaterialOptions matches the pipeline against a pixel material
 * and records the resulting renderer options. Prepare then uploads the structs, binds the
 * resources, picks the vertex shader from those options and issues the instanced draw. The
 * constructor creates the buffers and shader collection that Dispose releases.
 */
using System;
using System.Runtime.InteropServices;

using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Lights;
using SeldaVik.Core.Graphics.RenderPipeline;
using SeldaVik.Core.Maths;
using SeldaVik.Graphics.Direct2D;
using SeldaVik.Graphics.Direct3D11.Algorithms;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Library.Maths;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SeldaVik.Runtime.Attributes;

using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.Direct3D;

using D3D = SharpDX.Direct3D11;

namespace SeldaVik.Library.Graphics.Direct3D11 {
    /// <summary>
    /// One instance is reused across Self calls, so every field keeps its last value until a later
    /// call overwrites it.
    /// </summary>
    [ServiceImporter]
    public class CurveRepeatGeometryVertexSource : IDirect3D11VertexSource {
        #region CB STRUCTS

        /// <summary>
        /// CPU mirror of the vertex-stage constant buffer bound at slot 0. Each Vector3 is followed
        /// by a float so that each pair fills one 16-byte HLSL register, and the field order must
        /// match the shader's declaration.
        /// </summary>
        public struct cbufferdata {
            public Vector3 initialPosition;
            public float instanceStep;
            public Vector3 moveDirection;
            public float moveFactor;
            public Vector3 initialScaling;
            public float scalingFactor;
            public Vector3 normalizeMask;
            public float normalizeFactor;
            public Vector3 uniformAxis;
            public float normalizeRadius;
            /// <summary>
            /// Set to 1 or 0 in Self depending on whether the scale or shift texture has a single
            /// channel. Using ints keeps each flag 4 bytes wide, like an HLSL int.
            /// </summary>
            public int isScaleUniform;
            public int isMoveUniform;
            
            /// <summary>
            /// Number of entries in the per-instance scale-rate buffer bound at slot 3. It is 1
            /// when the one-element default buffer is used instead.
            /// </summary>
            public int scaleStepRateElementCount;
        }

        /// <summary>
        /// CPU mirror of the vertex-stage constant buffer bound at slot 1, holding the
        /// texture-coordinate tiling and the first object id.
        /// </summary>
        public struct cbuffertiling {
            public Vector2 textureTiling;
            
            public int objectId;
        }
        #endregion

        private Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// Constant buffers for the tiling and data structs, rewritten from those structs on every
        /// Prepare call.
        /// </summary>
        private DynamicConstantBuffer texTilingBuffer;
        private DynamicConstantBuffer dataBuffer;

        /// <summary>
        /// Shader collection that yields the binding context and the vertex fetch shader for a
        /// given set of renderer options.
        /// </summary>
        private CurveRepeaterVertexFetchShaders shaders;
        /// <summary>
        /// One-element buffer holding Vector3.One, bound at slot 3 whenever Self received no
        /// scale-rate buffer.
        /// </summary>
        private StructuredBufferReadView defaultScaleRate;

        private SeldaVik.Graphics.Direct3D11.Geometry geometry;
        private Matrix worldTransform;
        private int instanceCount;

        private cbuffertiling tiling;
        private cbufferdata data;

        /// <summary>
        /// Optional inputs from Self, bound to vertex texture slots 0 to 2 exactly as given, null
        /// included.
        /// </summary>
        private Texture1dReadView shiftTexture;
        private Texture1dReadView scaleTexture;
        private Texture1dReadView normalizeFactorTexture;
        private StructuredBufferReadView scaleInstanceRate;

        /// <summary>
        /// Filled by CheckPixelMaterialOptions and read by Prepare to choose the binding context
        /// and shader, so the pipeline match should run before drawing.
        /// </summary>
        private GeometryRendererOptions options;


        /// <summary>
        /// Creates the GPU resources once for the life of the node; throws ArgumentNullException
        /// for a null device.
        /// </summary>
        public CurveRepeatGeometryVertexSource(Direct3D11GraphicsDevice graphicsDevice) {
            if(graphicsDevice == null) {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }

            this.graphicsDevice = graphicsDevice;

            texTilingBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbuffertiling>();
            dataBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbufferdata>();
            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<CurveRepeaterVertexFetchShaders>();

            // The read view is taken inside the using block and kept after the buffer wrapper is
            // disposed; Dispose releases the view.
            using(var b = this.graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer<Vector3>(new[] { Vector3.One })) {
                defaultScaleRate = b.AcquireReadView();
            }
        }

        /// <summary>
        /// Graph entry point that stores the geometry, transform and instance count, copies the
        /// parameters into the constant-buffer structs and returns this same instance. Nothing
        /// reaches the GPU here; Prepare uploads the structs.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.verterxsources.curverepeatgeometry",
            "CurveRepeatGeometry",
            "Direct3D11",
            SubCategory = "VertexSource",
            Author = "daldetro",
            Help = "")]
        [Operator(false)]
        public IDirect3D11VertexSource Self(SeldaVik.Graphics.Direct3D11.Geometry geometry,
            Matrix worldTransform, 
            [Default(4)] int instanceCount,
            Vector3 initialPosition,
            [Default(new float[] { 0.0f, 1.0f, 0.0f })]Vector3 moveDirection,
            [Default(1f)]float moveFactor,
            [Default(new float[] { 1.0f, 1.0f, 1.0f })]Vector3 initialScaling,
            [Default(1f)]float scalingFactor,
            [Default(new float[] { 1.0f, 0.0f, 1.0f })]Vector3 normalizeMask,
            [Default(1f)]float normalizeRadius,
            [Default(0f)]float normalizeFactor,
            [Default(new float[] { 1.0f, 0.0f, 1.0f })] Vector3 uniformAxis,
            Texture1dReadView shiftTextureView,
            Texture1dReadView scaleTextureView,
            Texture1dReadView normalizedFactorTextureView,
            StructuredBufferReadView scaleInstanceRateView,
            [Default(new float[] { 1.0f, 1.0f })] Vector2 textureTiling,
            int startObjectId) {

            this.geometry = geometry;
            this.worldTransform = worldTransform;
            this.instanceCount = instanceCount;
            
            this.shiftTexture = shiftTextureView;
            this.scaleTexture = scaleTextureView;
            this.normalizeFactorTexture = normalizedFactorTextureView;

            // The flags are only updated when the matching texture is present; with a null texture
            // the previous value stays.
            if(scaleTexture != null) {
                this.data.isScaleUniform = scaleTexture.Format.IsSingleChannel() ? 1 : 0;
            }
            if(shiftTexture!=null) {
                this.data.isMoveUniform = shiftTexture.Format.IsSingleChannel() ? 1 : 0;
            }
            this.scaleInstanceRate = scaleInstanceRateView;
            // Per-instance step: for the default of 4 instances, 1f / 4 = 0.25.
            this.data.instanceStep = 1f / instanceCount;
            this.data.initialPosition = initialPosition;
            this.data.moveDirection = moveDirection;
            this.data.moveFactor = moveFactor;
            this.data.initialScaling = initialScaling;
            this.data.scalingFactor = scalingFactor;
            this.data.normalizeMask = normalizeMask;
            this.data.normalizeFactor = normalizeFactor;
            this.data.uniformAxis = uniformAxis;
            this.data.normalizeRadius = normalizeRadius;

            this.tiling.textureTiling = textureTiling;
            this.tiling.objectId = startObjectId;
            
            // Tells the shader how many scale-rate entries exist, so the count agrees with
            // whichever buffer Prepare binds at slot 3.
            if(scaleInstanceRate !=null) {
                this.data.scaleStepRateElementCount = this.scaleInstanceRate.ElementCount;
            }
            else {
                this.data.scaleStepRateElementCount = 1;
            }
            return this;
        }

        #region IDirect3D11VertexSource

        /// <summary>
        /// Uploads the current struct values and binds every resource to the vertex stage. It draws
        /// instanceCount copies only if the geometry attaches to the binding context for the
        /// current options. The read views are detached afterwards whether or not a draw happened.
        /// </summary>
        public void Prepare(RenderLayerContext layerContext, PixelShaderResource pixelShader) {
            var gpuContext = layerContext.GraphicsContext;

            // Each buffer is written before it is attached, so the bound buffer already holds this
            // frame's values.
            gpuContext.WriteConstantBuffer(dataBuffer, ref data);
            gpuContext.ResourceBindings.AttachConstantBuffer(dataBuffer, 0, ResourceBindingStageFlags.Vertex);

            gpuContext.WriteConstantBuffer(texTilingBuffer, ref tiling);
            gpuContext.ResourceBindings.AttachConstantBuffer(texTilingBuffer, 1, ResourceBindingStageFlags.Vertex);

            layerContext.GraphicsContext.ResourceBindings.AttachTextureReadView(shiftTexture, 0, ResourceBindingStageFlags.Vertex);
            layerContext.GraphicsContext.ResourceBindings.AttachTextureReadView(scaleTexture, 1, ResourceBindingStageFlags.Vertex);
            layerContext.GraphicsContext.ResourceBindings.AttachTextureReadView(normalizeFactorTexture, 2, ResourceBindingStageFlags.Vertex);

            // Slot 3 always receives a buffer, either the supplied one or the default, which
            // matches scaleStepRateElementCount as set in Self.
            if(scaleInstanceRate != null) {
                layerContext.GraphicsContext.ResourceBindings.AttachBufferReadView(scaleInstanceRate, 3, ResourceBindingStageFlags.Vertex);
            } 
            else {
                layerContext.GraphicsContext.ResourceBindings.AttachBufferReadView(defaultScaleRate, 3, ResourceBindingStageFlags.Vertex);
            }
            var bindingContext = shaders.GetBindingContext(options);
            // The pipeline state, world matrix and draw all depend on the geometry attaching; if
            // it fails, nothing is drawn.
            if(gpuContext.TryAttachGeometry(geometry, bindingContext)) {
                var vs = shaders.GetVertexfetcher(options);
                gpuContext.SetPipelineState(PipelineState.VSPS(vs, pixelShader));
                layerContext.SetWorldMatrix(gpuContext, ref worldTransform);
                geometry.DrawInstanced(gpuContext, instanceCount);
            }
            // Unbinds the vertex-stage read views starting at slot 0, so later passes don't see
            // this node's textures and buffer.
            layerContext.GraphicsContext.ResourceBindings.DetachResourceReadViews(0, 4, ResourceBindingStageFlags.Vertex);

        }

        /// <summary>
        /// Clears the vertex-stage read view in slot 0 after the layer has rendered.
        /// </summary>
        public void Clean(RenderLayerContext layerContext) {            
            layerContext.GraphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Vertex);
        }

        /// <summary>
        /// Declares what this vertex source supplies: normals and world position always, texture
        /// coordinates and object id on request, and never tangents or vertex colours. The match
        /// result then sets the options Prepare uses. They are written even if the match fails, and
        /// the success flag is returned as is.
        /// </summary>
        public bool CheckPixelMaterialOptions(ref PixelMaterialOptions pixelMaterialOptions, out VertexSourceResult result) {
            var vertexSourceOptions = new VertexSourceOptions() {
                NormalVector = FeatureRequirement.Required,
                TangentSpace = FeatureRequirement.Disabled,
                TextureCoordinates = FeatureRequirement.Optional,
                VertexColor = FeatureRequirement.Disabled,
                WorldPosition = FeatureRequirement.Required,
                ObjectId = FeatureRequirement.Optional,
            };
            var success = RenderPipelineUtilities.TryMatchPipeline(ref vertexSourceOptions, ref pixelMaterialOptions, out result);
            options.DepthOnlyRendering = false;
            options.TexturingEnabled = result.TextureCoordinates;
            options.NormalMappingEnabled = result.TangentSpace;
            options.ShadingModel = pixelMaterialOptions.ShadingModel;
            options.TesselationEnabled = false;
            options.ObjectIdEnabled = result.ObjectId; 
            return success;
        }

        #endregion

        #region IDisposable Support
        /// <summary>
        /// Releases the shader collection and disposes the buffers and default view created in the
        /// constructor; views passed into Self are left to their owner.
        /// </summary>
        public void Dispose() {
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            SeldaVik.Core.Utilities.SafeDispose(ref texTilingBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref dataBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref defaultScaleRate);
        }

        #endregion
    }
}
