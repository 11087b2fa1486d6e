/*
 * Sets up the pipeline to draw one line segment per particle. Each segment is built from the
 * particle's position and either a scaled direction (velocity or force) or a second stored
 * position. Attach writes the scale into a one-float constant buffer, binds the position buffer,
 * the mode's second buffer and the optional color and size buffers. It then picks one of four
 * shader sets, depending on whether texture coordinates are generated and whether color is used.
 * Draw issues the point draw and unbinds the views, so it follows Attach. The Options property
 * tells the segment renderer what this source can supply.
 */
using SharpDX.Direct3D;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Graphics.Direct3D11.Particles;
using SeldaVik.Runtime.Attributes;
using System;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class ParticlerSegmentSource : IDisposable, SeldaVik.Graphics.Direct3D11.ISegmentSource
    {
        /// <summary>
        /// Velocity and Force read a direction that is scaled; InitialToPosition and
        /// TargetToPosition read a second position and switch the shaders to from-to fetch mode.
        /// </summary>
        public enum SegmentType
        {
            Velocity, Force, InitialToPosition, TargetToPosition
        }

        Direct3D11GraphicsDevice graphicsDevice;

        SegmentShaders shaders;
        /// <summary>
        /// Holds the single float scale, bound to vertex-stage constant slot 0.
        /// </summary>
        DynamicConstantBuffer cbuffer;

        ParticleReader particleSystem;
        bool useColor;
        SegmentType mode;

        bool scaleByStepSize;
        float directionScale;
        bool sizeAsRadius;

        float maxLength;

        public ParticlerSegmentSource(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;

            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SegmentShaders>(0);

            this.cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<float>();
        }

        public LineSegmentSourceOptions Options
        {
            // Built anew on every read from the current reader and settings. AllowRadius needs
            // both a Size attribute and sizeAsRadius, and Attach reads this property again to
            // decide on the size buffer and the shaders.
            get
            {
                return new LineSegmentSourceOptions()
                {
                    EnableColor = particleSystem != null && particleSystem.HasAttribute(ParticleAttribute.Color),
                    AllowExtrusion = true,
                    AllowRadius = particleSystem != null && particleSystem.HasAttribute(ParticleAttribute.Size) && this.sizeAsRadius,
                    OutputTopology = LineSegmentSourceOutputTopology.PointFromTo,
                };
            }
        }


        [Metadata("flt.library.graphics.direct3d11.layers.particlesource", "ParticleSource", "Direct3D11",
         SubCategory = "LineSegment", Author = "daldetro", Help = "")]
        [Operator(false)]
        public SeldaVik.Graphics.Direct3D11.ISegmentSource This(ParticleReader particleSystem, float directionScale = 1.0f, float maxLength = 100.0f, 
                                            bool scaleByStepSize = true, bool useColor = true, bool sizeAsRadius = false,
                                            SegmentType mode = SegmentType.Velocity)
        {
            // Only stores settings; they are read at the next Attach.
            this.particleSystem = particleSystem;
            this.useColor = useColor;
            this.mode = mode;
            this.directionScale = directionScale;
            this.scaleByStepSize = scaleByStepSize;
            this.sizeAsRadius = sizeAsRadius;
            this.maxLength = maxLength;
            return this;
        }

        public bool Enabled
        {
            get { return particleSystem != null; }
        }

        public void Attach(RenderLayerContext layerContext, ref LineSegmentRendererOptions options)
        {
            if (particleSystem != null)
            {
                Direct3D11GraphicsContext ctx = layerContext.GraphicsContext;

                // Example: directionScale 1.0 with scaleByStepSize and a last step size of 0.02
                // writes 0.02 to the buffer; without step scaling it writes 1.0.
                float scale = directionScale;
                // Compensate varying sim step size for correct animation
                if (scaleByStepSize)
                {
                    scale *= particleSystem.LastStepSize;
                }
                ctx.WriteConstantBuffer(this.cbuffer, ref scale);

                // No input layout is attached; each point's data comes from the read views and
                // constant buffer bound to the vertex stage.
                ctx.AttachNullLayout(PrimitiveTopology.PointList);

                ctx.ResourceBindings.AttachConstantBuffer(this.cbuffer, 0, ResourceBindingStageFlags.Vertex);
                ctx.ResourceBindings.AttachBufferReadView(particleSystem.GetReadView(ParticleAttribute.Position), 
                    (int)BindingTarget.ParticlePositionBuffer, ResourceBindingStageFlags.Vertex);

                SegmentShaders.FetchMode vecSrc = SegmentShaders.FetchMode.FromDirection_SeparateBuffers;
                switch (this.mode)
                {
                    case SegmentType.Velocity:
                        ctx.ResourceBindings.AttachBufferReadView(particleSystem.GetReadView(ParticleAttribute.Velocity), 
                            (int)BindingTarget.ParticlePartcileAttr0, ResourceBindingStageFlags.Vertex);
                        break;

                    case SegmentType.Force:
                        ctx.ResourceBindings.AttachBufferReadView(particleSystem.GetReadView(ParticleAttribute.Force), 
                            (int)BindingTarget.ParticlePartcileAttr0, ResourceBindingStageFlags.Vertex);
                        break;

                    case SegmentType.InitialToPosition:
                        // If the reader lacks the needed position attribute, Attach returns here;
                        // the scale, topology and position buffer are already set, but no pipeline
                        // state is chosen.
                        if (!particleSystem.HasAttribute(ParticleAttribute.InitialPosition))
                            return;
                        ctx.ResourceBindings.AttachBufferReadView(particleSystem.GetReadView(ParticleAttribute.InitialPosition),
                            (int)BindingTarget.ParticlePartcileAttr0, ResourceBindingStageFlags.Vertex);
                        vecSrc =  SegmentShaders.FetchMode.FromTo_SeparateBuffers;
                        break;
                    case SegmentType.TargetToPosition:
                        if (!particleSystem.HasAttribute(ParticleAttribute.TargetPosition))
                            return;
                        ctx.ResourceBindings.AttachBufferReadView(particleSystem.GetReadView(ParticleAttribute.TargetPosition),
                            (int)BindingTarget.ParticlePartcileAttr0, ResourceBindingStageFlags.Vertex);
                        vecSrc = SegmentShaders.FetchMode.FromTo_SeparateBuffers;
                        break;
                }

                // Color is used only when the reader has it and useColor is set, while the
                // EnableColor option depends on the attribute alone.
                bool hasColor = particleSystem.HasAttribute(ParticleAttribute.Color) && this.useColor;

                if (hasColor)
                {
                    ctx.ResourceBindings.AttachBufferReadView(particleSystem.GetReadView(ParticleAttribute.Color), 
                        (int)BindingTarget.ParticlePartcileAttr1, ResourceBindingStageFlags.Vertex);
                }
                // Reads Options again, so the size buffer is bound exactly when the radius flag
                // passed to the shaders below is true.
                if (this.Options.AllowRadius)
                {
                    ctx.ResourceBindings.AttachBufferReadView(particleSystem.GetReadView(ParticleAttribute.Size), 
                        (int)BindingTarget.ParticlePartcileAttr2, ResourceBindingStageFlags.Vertex);
                }
                  

                // Four shader sets cover the two flags; for example, GenerateTexCoord on with
                // color off selects PositionGradient. Each set gets the fetch mode, the radius
                // flag, and the renderer's extrusion geometry shader and pixel shader.
                if(options.GenerateTexCoord)
                {
                    if (hasColor)
                    {
                        ctx.SetPipelineState(shaders.PositionColorGradient(vecSrc, this.Options.AllowRadius, options.ExtrudeGeometryShader, options.PixelShader));
                        return;
                    }
                    ctx.SetPipelineState(shaders.PositionGradient(vecSrc, this.Options.AllowRadius, options.ExtrudeGeometryShader, options.PixelShader));
                }
                else
                {
                    if (hasColor)
                    {
                        ctx.SetPipelineState(shaders.PositionColor(vecSrc, this.Options.AllowRadius, options.ExtrudeGeometryShader, options.PixelShader));
                        return;
                    }
                    ctx.SetPipelineState(shaders.PositionOnly(vecSrc, this.Options.AllowRadius, options.ExtrudeGeometryShader, options.PixelShader));
       
                }
            }
        }

        public void Draw(RenderLayerContext layerContext)
        {
            // Needs an earlier Attach with a non-null reader. Afterwards four vertex-stage read
            // view slots starting at VSAttachmentStart are unbound; Attach binds at most four read
            // views.
            particleSystem.DrawPoints(layerContext.GraphicsContext);
            layerContext.GraphicsContext.ResourceBindings.DetachResourceReadViews((int)(DefaultBindings.VSAttachmentStart), 4, ResourceBindingStageFlags.Vertex);
        }


        public void Dispose()
        {
            this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
            this.cbuffer.Dispose();
        }
    }
}
