/*
 * Emits particles spread over the triangles of an animated skinned mesh. The mesh is drawn into a
 * 1×1 viewport with a skinning shader that uses a precomputed table of barycentric coordinates,
 * and the pixel stage appends the particles. OnInitialize builds that table once as an immutable
 * buffer. Each DoEmit chooses the technique from the system's Color attribute and the texture,
 * rebuilds the input layout only when the mesh changes, and binds the particle buffers, the bone
 * data and the size and tessellation ranges. It then draws every subset and unbinds the stages it
 * used. The emitted count is read back from the position counter, because the CPU cannot know it.
 */
using SDX=SharpDX;
using SD11 = SharpDX.Direct3D11;

using FeralTic.DX11;
using FeralTic.DX11.Resources;
using FeralTic.DX11.Geometry;

using SeldaVik.Core.DX11.Interfaces;

using EvveTo.Particles;
using EvveTo;

using SeldaVik.Core.Maths.Generators;




namespace SeldaVik.DX11.Nodes
{
    public class TesselatedSkinnedGeometryEmitter : AbstractParticleEmitter<TesselatedSkinnedGeometryEmitter.Props>
    {
        /// <summary>
        /// MinSize, MaxSize, MinTessel and MaxTessel are passed straight to the shader. The
        /// defaults are 0.1 to 20 for size and 1 to 8 for tessellation.
        /// </summary>
        public class Props : ParticleEmitterProperties
        {
            public float VelocityScale { get; set; }

            public float MinSize { get; set; }
            public float MaxSize { get; set; }

            public float MinTessel { get; set; }
            public float MaxTessel { get; set; }


            [SeldaVik.Core.Attributes.Name("Emit Color")]
            public SharpDX.Color4 Emitcolor { get; set; }

            /// <summary>
            /// Modeltexture and Transform are marked Ignore, and the owner sets them directly.
            /// </summary>
            [SeldaVik.Core.Attributes.Ignore]
            public IDxShaderResource Modeltexture { get; set; }

            [SeldaVik.Core.Attributes.Ignore]
            public SDX.Matrix Transform { get; set; }

            public Props()
            {
                this.VelocityScale = 1.0f;
                this.MinSize = 0.1f;
                this.MaxSize = 20.0f;

                this.MinTessel = 1.0f;
                this.MaxTessel = 8.0f;
                this.Transform = SDX.Matrix.Identity;

            }
        }

        /// <summary>
        /// Input layout built for layoutGeometry against pass 0's signature, and disposed in
        /// OnDispose.
        /// </summary>
        SD11.InputLayout layout;

        /// <summary>
        /// Immutable table of 65536 barycentric Vector3 values, bound as BARYBUFFER together with
        /// its element count.
        /// </summary>
        DX11StructuredBuffer baryBuffer;


        public IAnimatedSkinnedGeometry Geometry { get; set; }

        protected override string ShaderName
        {
            get { return "SkinnedGeometryEmitterTess"; }
        }

        public TesselatedSkinnedGeometryEmitter()
        {
            this.Properties = new Props();
 
        }

        protected override void OnInitialize()
        {

            // Generates the 65536 barycentric entries once. The table never changes after this.
            var mcodes = BarycentricGenerator.Generate(0, 65536);
            this.baryBuffer = DX11StructuredBuffer.CreateImmutable<SharpDX.Vector3>(this.device, mcodes);
        }       

        /// <summary>
        /// The mesh the current layout matches. It starts null, so the first emit always builds a
        /// layout.
        /// </summary>
        private ISkinnedGeometry layoutGeometry;

        /// <summary>
        /// Draws every subset of the skinned mesh as triangles: the geometry shader spreads between
        /// MinTessel and MaxTessel points over each skinned triangle through the barycentric table,
        /// and the pixel shader appends one particle per point, so the count comes from the
        /// position counter.
        /// </summary>
        protected override ParticleEmitterResult DoEmit(RenderContext context, ParticleEmitterContext emitterContext)
        {
            if (this.Geometry == null || this.Geometry.Geometry == null)
            {
                return ParticleEmitterResult.DidNotRun();
            }
            var geometry = this.Geometry.Geometry;

            var attributes = ParticleAttribute.Position | ParticleAttribute.Velocity;
            // The Color attribute selects the technique. A texture, when present, takes priority
            // over the flat emit colour, and without Color the plain Emit technique is used
            // whatever the texture.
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
            // Size adds only to the written attributes. The technique is the same with or without
            // it.
            if (emitterContext.HasAttribute(ParticleAttribute.Size))
            {
                attributes |= ParticleAttribute.Size;
            }

            // The layout is rebuilt only when a different mesh arrives. The old layout is disposed
            // first so it is not left behind.
            if (geometry != this.layoutGeometry)
            {
                if (this.layout != null)
                {
                    this.layout.Dispose();
                }
                // Built from pass 0's input signature and the mesh's input elements, so the vertex
                // layout matches what that pass expects.
                this.layout = new SD11.InputLayout(this.device.Device, this.ShaderInstance.GetPass(0).Description.Signature, geometry.InputElements);
                this.layoutGeometry = geometry;
            }

            emitterContext.ApplyCountBuffer(this.ShaderInstance);
            // True goes with reading the count from the position counter at the end.
            emitterContext.BindForWrite(this.ShaderInstance, attributes, true);

            this.ShaderInstance.SetBySemantic("TRANSFORM", this.Properties.Transform);
            this.ShaderInstance.SetBySemantic("VELOCITYSCALE", this.Properties.VelocityScale);
            this.ShaderInstance.SetBySemantic("MINSIZE", this.Properties.MinSize);
            this.ShaderInstance.SetBySemantic("MAXSIZE", this.Properties.MaxSize);
            this.ShaderInstance.SetBySemantic("MINTESSEL", this.Properties.MinTessel);
            this.ShaderInstance.SetBySemantic("MAXTESSEL", this.Properties.MaxTessel);
            this.ShaderInstance.SetBySemantic("BARYBUFFER", this.baryBuffer.ShaderView);
            this.ShaderInstance.SetBySemantic("BARYCOUNT", this.baryBuffer.ElementCount);
            // Skinning matrices, bone lookup table and bind pose are set by variable name, not by
            // semantic.
            this.ShaderInstance.SetByName("SkinningMatrices", this.Geometry.AnimationTransforms);
            this.ShaderInstance.SetByName("SkinningIndices", geometry.BoneLookupTable);
            this.ShaderInstance.SetByName("BindPose", geometry.BindPose);

            // A 1×1 viewport, so every triangle rasterizes into the same single pixel area.
            context.Context.Rasterizer.SetViewport(new SDX.ViewportF(0, 0, 1, 1));
            // Applied once: applying the pass again would reset the position counter it counts
            // the points with.
            this.ShaderInstance.ApplyPass(context, 0);
            for (int i = 0; i < geometry.SubsetCount; i++)
            {
                // Each subset is drawn as a triangle list with the cached layout.
                geometry.AttachAndDraw(context, this.layout, i, SDX.Direct3D.PrimitiveTopology.TriangleList);
            }
            context.CleanUpPS();
            context.CleanUpVS();
            context.ClearShaderStages();
            // Binds eight null unordered-access views from slot 0, so the particle buffers written
            // by the pixel stage no longer stay bound to the output merger.
            context.Context.OutputMerger.SetTargets(0, new SD11.UnorderedAccessView[8], new int[8]);

            // The count comes from the GPU counter, because how many points each triangle yields
            // is decided in the shader.
            return emitterContext.GetPositionCounter();
        }

        /// <summary>
        /// Disposes the base class first, then the barycentric buffer and the layout. Each is
        /// nulled so a repeated dispose does nothing.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();
            if (this.baryBuffer != null)
            {
                this.baryBuffer.Dispose();
                this.baryBuffer = null;
            }
            if (this.layout != null)
            {
                this.layout.Dispose();
                this.layout = null;
            }
        }
    }
}
