/*
 * Draws the vertices of a compute-geometry input as tessellated segments with the
 * "forward.DrawSegmentsTesselated" effect, using a line list with adjacency. Shader values come
 * from two places. Props fields marked NamedAttachment are bound to shader variables through
 * CreateAttachedProperties, while the channel fields pick per-vertex weight buffers that OnRender
 * binds by name. Colors come from an optional palette input, or else from a one-entry white buffer
 * built at startup. OnRender draws only when the geometry handler reports an interface.
 */
using SeldaVik;
using SeldaVik.API.DX11;
using SeldaVik.Core;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using FeralTic.DX11.Resources;
using SharpDX;
using SharpDX.Direct3D11;
using System;
using SeldaVik.Core.DX11;
using SeldaVik.Core.Attributes;

namespace SeldaVik.DX11.SceneGraph.Nodes
{
    [SceneGraphNode(Name = "Segments", Category = "Materials", SubCategory = "Forward", SystemName = "flt.dx11.sg.fmat.segmentsDrawer")]
    public class TesselatedSegmentsNode : SceneGraphRenderObjectNode
    {
        /// <summary>
        /// Each property is shown under its Name. The NamedAttachment ones are also attached to the
        /// shader variable of that name; the channel ones are read in OnRender.
        /// </summary>
        class Props
        {
            /// <summary>
            /// Defaults are white, tessellation factor 16, radius multiplier 1, both clamps 0 to 1
            /// and phase 0. NormalsMultiplier and every channel stay at 0, so all weight buffers
            /// start on channel 0.
            /// </summary>
            public Props()
            {
                this.Color = SharpDX.Color4.White;
                this.TesselationFactor = 16f;
                this.RadiusMultiplier = 1f;
                this.InnerClamp = new Vector2(0, 1);
                this.CyclesClamp = new Vector2(0, 1);
                this.AdditionalPhase = 0;
            }

            [Name("Color")]
            [NamedAttachment("Color")]
            public SharpDX.Color4 Color { get; set; }

            [Name("Tesselation Factor")]
            [NamedAttachment("TesselationFactor")]
            public float TesselationFactor { get; set; }

            [Name("Radius Multiplier")]
            [NamedAttachment("RadiusMultiplier")]
            public float RadiusMultiplier { get; set; }

            [Name("Inner Radius Clamp")]
            [NamedAttachment("InnerRadiusClamp")]
            public Vector2 InnerClamp { get; set; }

            [Name("Cycles Clamp")]
            [NamedAttachment("CyclesClamp")]
            public Vector2 CyclesClamp { get; set; }

            [Name("Additional Phase")]
            [NamedAttachment("AdditionalPhase")]
            public float AdditionalPhase { get; set; }

            [Name("Normals Multiplier")]
            [NamedAttachment("NormalsMultiplier")]
            public float NormalsMultiplier { get; set; }

            /// <summary>
            /// Channel indices passed to GetWeightBuffer on the geometry's vertices; none of them
            /// has a shader attachment.
            /// </summary>
            [Name("Outer Radius Channel")]
            public int OuterChannel { get; set; }
            [Name("Inner Radius Channel")]
            public int InnerChannel { get; set; }
            [Name("Phase Channel")]
            public int PhaseChannel { get; set; }
            [Name("Cycles Channel")]
            public int CyclesChannel { get; set; }
            [Name("Normals Scale Channel")]
            public int NormalsChannel { get; set; }

        }

        GenericHandler<IComputeGeometryObject> computeGeometry;
        GenericHandler<IColorPaletteFactory> colorPaletteHandler;
        SimpleRenderableObject<StructuredGeometry> renderable;

        Props properties = new Props();

        DX11StructuredBuffer colorPalette;

        protected override void Initialized()
        {
            this.computeGeometry = new GenericHandler<IComputeGeometryObject>(Container);
            this.colorPaletteHandler = new GenericHandler<IColorPaletteFactory>(Container);
            using (var effect = EffectManager.Instance.GetEffect("forward.DrawSegmentsTesselated"))
            {
                this.renderable = SimpleRenderableObject<StructuredGeometry>.FromEffect(this.Container.RenderDevice, effect, (drawable, ctx) =>
                  {
                      // Generates the vertex draw call, binds the geometry as a line list with
                      // adjacency (four vertices per primitive), then draws the vertices.
                      drawable.Vertices.GenerateVertexDrawCall(ctx);
                      drawable.BindVertex(ctx, SharpDX.Direct3D.PrimitiveTopology.LineListWithAdjacency);
                      drawable.Vertices.DrawVertex(ctx);
                  });
            }

          

            // Must come after the renderable is created, since the attachments target its
            // ShaderInstance.
            this.Container.CreateAttachedProperties<Props>(this.properties, this.renderable.ShaderInstance);

            // Immutable one-element white palette, used when no palette input is connected; it
            // gives the shader a colorCount of 1.
            this.colorPalette = DX11StructuredBuffer.CreateImmutable(this.Container.RenderDevice, new[] { SharpDX.Color4.White });
        }

        public override void Dispose()
        {
            this.renderable.ShaderInstance.Dispose();
            base.Dispose();
        }
        protected override void OnUpdate(Interfaces.IRenderObject parent, SceneGraphSettings settings)
        {
            if (this.computeGeometry.HasInterface)
            {
                this.computeGeometry.Interface.Update(this, settings);
            }
        }

        protected override void OnRender(Interfaces.IRenderObject parent, SceneGraphSettings settings)
        {

            if (this.computeGeometry.HasInterface)
            {
                // Clearing stages before and after the draw keeps bindings from other draws out
                // and leaves none behind.
                this.RenderContext.ClearShaderStages();

                var geom = this.computeGeometry.Interface.Geometry;
                geom.GenerateDrawCall(settings.RenderContext, 1);

                this.renderable.ApplyGlobals(settings);

                this.renderable.SetDrawObject(geom);
                // A connected palette factory supplies its palette buffer; otherwise the fallback
                // palette is used. The element count of whichever buffer is chosen goes to
                // colorCount.
                var colorBuffer = this.colorPaletteHandler.HasInterface ? this.colorPaletteHandler.Interface.Palette.Buffer : this.colorPalette;
                this.renderable.ShaderInstance.SetByName("PositionBuffer", geom.Vertices.PositionBuffer.ShaderView);
                this.renderable.ShaderInstance.SetByName("NormalsBuffer", geom.Vertices.NormalsBuffer.ShaderView);
                this.renderable.ShaderInstance.SetByName("ColorBuffer", colorBuffer.ShaderView);
                this.renderable.ShaderInstance.SetByName("colorCount", colorBuffer.ElementCount);
                // Each weight buffer is paired with a count equal to the geometry's maximum vertex
                // count, not the buffer's own element count.
                this.renderable.ShaderInstance.SetByName("InnerRadiusBuffer", geom.Vertices.GetWeightBuffer(this.properties.InnerChannel).ShaderView);
                this.renderable.ShaderInstance.SetByName("innerRadiusCount", geom.Vertices.MaxVertexCount);

                this.renderable.ShaderInstance.SetByName("OuterRadiusBuffer", geom.Vertices.GetWeightBuffer(this.properties.OuterChannel).ShaderView);
                this.renderable.ShaderInstance.SetByName("outerRadiusCount", geom.Vertices.MaxVertexCount);

                this.renderable.ShaderInstance.SetByName("PhaseBuffer", geom.Vertices.GetWeightBuffer(this.properties.PhaseChannel).ShaderView);
                this.renderable.ShaderInstance.SetByName("phaseCount", geom.Vertices.MaxVertexCount);

                this.renderable.ShaderInstance.SetByName("CyclesBuffer", geom.Vertices.GetWeightBuffer(this.properties.CyclesChannel).ShaderView);
                this.renderable.ShaderInstance.SetByName("cyclesCount", geom.Vertices.MaxVertexCount);

                // The normals scale buffer is bound without a matching count.
                this.renderable.ShaderInstance.SetByName("NormalsScaleBuffer", geom.Vertices.GetWeightBuffer(this.properties.NormalsChannel).ShaderView);

                this.renderable.DrawGeometry(settings, SharpDX.Matrix.Identity, 0);

                this.RenderContext.ClearShaderStages();
            }
        }
    }
}
