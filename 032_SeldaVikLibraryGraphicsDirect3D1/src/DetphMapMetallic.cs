/*
 * Builds a render-layer command that shades a physically based metallic surface from a depth
 * texture and an optional diffuse texture. The constructor creates a dynamic constant buffer, a
 * shader collection and a two-slot pixel texture table. SolidColor stores the operator inputs in
 * fields and returns a command bound to Draw, which reads those fields when it runs. Draw binds
 * the buffer, a sampler and the textures, fills the material constants, picks a pipeline variant
 * and issues one three-vertex draw. Dispose gives back the buffer, the shader collection and the
 * table.
 */
using System;

using SharpDX;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    using SeldaVik.Core.Attributes;
    using SeldaVik.Core.Collections;
    using SeldaVik.Graphics.Direct3D11;
    using SeldaVik.Graphics.Direct3D11.LayerRenderer;
    using SeldaVik.Graphics.Direct3D11.SceneRenderer;
    using SeldaVik.Runtime.Attributes;

    [ServiceImporter]
    public class DetphMapMetallic : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;
        DynamicConstantBuffer materialBuffer;
        /// <summary>
        /// Mirrors the pixel shader's material constants. Each Vector3 is followed by a float so
        /// that the pair fills one 16-byte register, and ambientIntensity starts a fourth register.
        /// Field order and types must match the shader's layout.
        /// </summary>
        struct cbMaterial
        {
            public Vector3 emissiveColor;
            public float roughness;
            public Vector3 diffuseColor;
            public float ambientOcclusionFactor;
            public Vector3 specularColor;
            public float reflectionIntensity;
            public float ambientIntensity;
        }
        DepthMapShaders shaders;
        ResourceBindingTable texturesTable;
        Texture2dReadView depthMapTexture;
        Texture2dReadView diffuseMapTexture;
        private bool flipNormals;
        private Color4 emissiveColor;
        private Color4 diffuseColor;
        private float metalness;
        private float roughness;
        private float reflectionInstensity;
        private float ambientInstensity;
        private float aoFactor;
        public DetphMapMetallic(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new System.ArgumentNullException("graphicsDevice");
            }
            this.graphicsDevice = graphicsDevice;
            materialBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbMaterial>();
            // The lambda tells the device's factory how to construct the collection. Because the
            // collection comes from the factory, Dispose hands it back through Release rather than
            // disposing it directly.
            shaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<DepthMapShaders>(() =>
            {
                return new DepthMapShaders(this.graphicsDevice);
            });

            // One entry covers two pixel-stage shader resource slots starting at 0. Draw puts the
            // depth map in slot 0 and the diffuse map in slot 1.
            var builder = new ResourceBindingTableBuilder().AddShaderResourcesEntry(0, 2, ResourceBindingStageFlags.Pixel);
            texturesTable = builder.Build();
        }

        [MetadataAttribute(
            "flt.library.graphics.direct3d11.forward.depthmappbr",
            "PbrDepthMap",
            "Direct3D11",
            SubCategory = "RenderLayers",
            Author = "daldetro",
            Help = "")]
        [OperatorAttribute(false)]
        public RenderLayerItem SolidColor(
            bool flipNormals,
            Color4 emissiveColor,
            [Default(new float[] { 1f, 1f, 1f, 1f })]Color4 diffuseColor,
            float metalness,
            float roughness,
            float reflectionIntensity,
            float ambientIntensity,
            float aoFactor,
            Texture2dReadView depthTexture,
            Texture2dReadView diffuseMapTexture)
        {
            // Nothing is drawn here; the inputs are only stored. The returned command calls Draw,
            // so a draw uses whatever values the most recent call stored.
            this.flipNormals = flipNormals;
            this.emissiveColor = emissiveColor;
            this.diffuseColor = diffuseColor;
            this.metalness = metalness;
            this.roughness = roughness;
            this.reflectionInstensity = reflectionIntensity;
            this.ambientInstensity = ambientIntensity;
            this.aoFactor = aoFactor;
            this.depthMapTexture = depthTexture;
            this.diffuseMapTexture = diffuseMapTexture;
            return RenderLayerItem.Command("Pbr Metallic - Depth Map", Draw);
        }

        /// <summary>
        /// Returns the native view pointer for binding, or IntPtr.Zero for a null view so that the
        /// slot is bound empty.
        /// </summary>
        private IntPtr GetNativeViewPointer(ref Texture2dReadView readView)
        {
            if (readView == null)
                return IntPtr.Zero;
            return readView.View.NativePointer;
        }
        void Draw(RenderLayerContext layerContext)
        {
            var context = layerContext.GraphicsContext;
            var resBinds = context.ResourceBindings;

            resBinds.AttachConstantBuffer(materialBuffer, 0, ResourceBindingStageFlags.Pixel);
            resBinds.AttachSampler(
                    graphicsDevice.RenderStates.Sampler.GetState(SeldaVik.Core.Graphics.SamplerStatePreset.LinearClamp),
                    0, ResourceBindingStageFlags.Pixel);
            // Without a depth map nothing is bound into the table, written or drawn. The constant
            // buffer and sampler attached above stay attached.
            if (depthMapTexture != null)
            {
                texturesTable.SetShaderResource(0, 0, GetNativeViewPointer(ref depthMapTexture));
                // The diffuse map may be null. In that case slot 1 gets a zero pointer and the
                // last GetPipeline argument below is false.
                texturesTable.SetShaderResource(0, 1, GetNativeViewPointer(ref diffuseMapTexture));

                context.ResourceBindings.AttachTable(ref texturesTable);

                var material = new cbMaterial();
                material.ambientIntensity = ambientInstensity;
                material.ambientOcclusionFactor = aoFactor;
                material.diffuseColor = diffuseColor.ToVector3();
                material.emissiveColor = emissiveColor.ToVector3();
                material.reflectionIntensity = reflectionInstensity;
                material.roughness = roughness;
                // Metalness travels in specularColor.X. Y and Z stay 0 because the struct was
                // freshly created.
                material.specularColor.X = metalness;

                context.WriteConstantBuffer(materialBuffer, ref material);
                // The variant depends on four things: the shading model, whether this is the
                // forward render phase, flipped normals, and whether a diffuse map is present.
                var pipe = shaders.GetPipeline(Core.Graphics.Lights.ShadingModel.PbrMetallic,
                    layerContext.RenderPhase == Core.Graphics.RenderPhaseType.Forward,
                    flipNormals,
                    diffuseMapTexture != null);
                context.SetPipelineState(pipe);
                // No input layout or vertex buffer is bound, so the vertex shader itself has to
                // produce the positions of the three vertices.
                context.AttachNullLayout(SharpDX.Direct3D.PrimitiveTopology.TriangleList);
                context.DrawPoints(3, 0);
                // Detaching after the draw keeps the two texture slots from staying bound for
                // later commands.
                context.ResourceBindings.DetachTable(ref texturesTable);
            }
        }

        public void Dispose()
        {
            if (materialBuffer != null)
            {
                materialBuffer.Dispose();
                materialBuffer = null;
            }
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            texturesTable.Dispose();
        }
    }
}
