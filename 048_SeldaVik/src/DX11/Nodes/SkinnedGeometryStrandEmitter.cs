using SDX=SharpDX;
using SD11 = SharpDX.Direct3D11;

using FeralTic.DX11;
using FeralTic.DX11.Resources;
using FeralTic.DX11.Geometry;

using SeldaVik.Core.DX11.Interfaces;

using EvveTo.Particles;
using EvveTo;
using SeldaVik.Core.Attributes;

namespace SeldaVik.DX11.Nodes
{
    /// <summary>
    /// Skinned-mesh emitter that grows strands; resolution and distance are node-editable
    /// properties.
    /// </summary>
    public class SkinnedGeometryStrandEmitter : AbstractParticleEmitter<SkinnedGeometryStrandEmitter.Props>
    {
        public class Props : ParticleEmitterProperties
        {
            public float VelocityScale { get; set; }

            [Name("Emit Color")]
            public SharpDX.Color4 Emitcolor { get; set; }

            [Name("Strand Resolution")]
            public int StrandResolution { get; set; }

            [Name("Strand Distance")]
            public float StrandDistance { get; set; }

            [Ignore]
            public IDxShaderResource Modeltexture { get; set; }

            /// <summary>
            /// StrandResolution and StrandDistance have no defaults here and start at zero until
            /// they are edited.
            /// </summary>
            public Props()
            {
                this.VelocityScale = 1.0f;

            }
        }

        SD11.InputLayout layout;

        public IAnimatedSkinnedGeometry Geometry { get; set; }

        protected override string ShaderName
        {
            get { return "SkinnedGeometryStrandEmitter"; }
        }

        public SkinnedGeometryStrandEmitter()
        {
            this.Properties = new Props();
        }

        protected override void OnInitialize()
        {
 
        }

        private ISkinnedGeometry layoutGeometry;

        /// <summary>
        /// Grows one strand of StrandResolution particles from every vertex of the skinned mesh,
        /// drawn as points after the ones already emitted. Strands need a per-particle strand
        /// counter; without one the emitter does not run.
        /// </summary>
        protected override ParticleEmitterResult DoEmit(RenderContext context, ParticleEmitterContext emitterContext)
        {
            if (this.Geometry == null || this.Geometry.Geometry == null)
            {
                return ParticleEmitterResult.DidNotRun();
            }
            if (!emitterContext.HasAttribute(ParticleAttribute.StrandCounter))
            {
                return ParticleEmitterResult.DidNotRun();
            }
            var geometry = this.Geometry.Geometry;

            var attributes = ParticleAttribute.Position | ParticleAttribute.PositionOld | ParticleAttribute.Velocity | ParticleAttribute.StrandCounter;
            if (emitterContext.HasAttribute(ParticleAttribute.Color))
            {
                if (this.Properties.Modeltexture != null)
                {
                    this.ShaderInstance.SelectTechnique("EmitTexture");
                    this.ShaderInstance.SetBySemantic("MODELTEXTURE", this.Properties.Modeltexture.ShaderView);
                }
                else
                {
                    this.ShaderInstance.SelectTechnique("EmitColor");
                    this.ShaderInstance.SetBySemantic("EMITCOLOR", this.Properties.Emitcolor);
                }
                attributes |= ParticleAttribute.Color;
            }
            else
            {
                this.ShaderInstance.SelectTechnique("Emit");
            }

            if (geometry != this.layoutGeometry)
            {
                if (this.layout != null)
                {
                    this.layout.Dispose();
                }
                this.layout = new SD11.InputLayout(this.device.Device, this.ShaderInstance.GetPass(0).Description.Signature, geometry.InputElements);
                this.layoutGeometry = geometry;
            }

            emitterContext.ApplyCountBuffer(this.ShaderInstance);
            emitterContext.BindForWrite(this.ShaderInstance, attributes, false);

            this.ShaderInstance.SetBySemantic("VELOCITYSCALE", this.Properties.VelocityScale);
            this.ShaderInstance.SetBySemantic("STRANDRESOLUTION", this.Properties.StrandResolution);
            this.ShaderInstance.SetBySemantic("STRANDDISTANCE", this.Properties.StrandDistance);
            this.ShaderInstance.SetByName("SkinningMatrices", this.Geometry.AnimationTransforms);
            this.ShaderInstance.SetByName("SkinningIndices", geometry.BoneLookupTable);
            this.ShaderInstance.SetByName("BindPose", geometry.BindPose);

            context.Context.Rasterizer.SetViewport(new SDX.ViewportF(0, 0, 1, 1));
            int vertexCount = 0;
            for (int i = 0; i < geometry.SubsetCount; i++)
            {
                this.ShaderInstance.SetBySemantic("VERTEXOFFSET", vertexCount);
                this.ShaderInstance.ApplyPass(context, 0);
                geometry.AttachAndDrawPerVertex(context, this.layout, i, SDX.Direct3D.PrimitiveTopology.PointList);
                vertexCount += geometry.GetVertexCount(i);
            }
            context.CleanUpPS();
            context.CleanUpVS();
            context.ClearShaderStages();
            context.Context.OutputMerger.SetTargets(0, new SD11.UnorderedAccessView[8], new int[8]);

            // Every vertex grows StrandResolution particles, e.g. 100 vertices at 8 gives 800.
            return ParticleEmitterResult.Static(checked((uint)(vertexCount * this.Properties.StrandResolution)));
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            if (this.layout != null)
            {
                this.layout.Dispose();
                this.layout = null;
            }
        }
    }
}
