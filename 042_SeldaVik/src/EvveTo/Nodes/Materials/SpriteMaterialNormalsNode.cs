/*
 * A deferred sprite material that orients sprites by per-point normals. It takes its points from
 * one of two sources: a particle system that has a Normals attribute, or compute-generated
 * geometry. Both sources are tracked through the container sink's events. When both are connected,
 * the compute geometry wins in PrepareRender and DrawGeometry. SelectTechnique stores the chosen
 * effect pass in currentPass, PrepareRender binds the buffers of whichever source is active, and
 * DrawGeometry applies that stored pass and draws. Effect variables and passes are looked up once
 * into a private cache when the node initializes.
 */
using SharpDX;
using SeldaVik;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11.SceneGraph;
using FeralTic;
using EvveTo.Particles;
using SharpDX.Direct3D11;
using SeldaVik.Nodes.DX11.SceneGraph;
using SeldaVik.Core.DX11;

namespace EvveTo.Nodes.Materials
{
    [SceneGraphNode(Name = "SpriteNormals", Category = "Materials", SubCategory = "Deffered", SystemName = "flt.dx11.sg.dmat.spritenormals")]
    public class SpriteMaterialNormalsNode : AbstractMaterialNode
    {
        private INodeParameter<float> radius;

        /// <summary>
        /// Unlike the preset used by the other sprite nodes, this cache is attached to the effect
        /// instance once and then applied without arguments in PrepareRender.
        /// </summary>
        private DefferedMaterialPresetCache material;

        private EffectVariableCache variableCache;

        private IParticleSystemObject particles;
        private IComputeGeometryObject compute;

        /// <summary>
        /// Written by SelectTechnique and read by DrawGeometry, so SelectTechnique has to run first
        /// in each render.
        /// </summary>
        private EffectPass currentPass;

        protected override string EffectName
        {
            get { return "deffered.materials.RenderSprites"; }
        }

        protected override bool NeedGeometry
        {
            get { return false; }
        }

        /// <summary>
        /// The material cache and the variable cache are both built from instance here, so the
        /// effect instance has to exist already when OnInitialize runs.
        /// </summary>
        protected override void OnInitialize()
        {
            this.Container.AddHandler<IParticleSystemObject>(false);
            this.Container.AddHandler<IComputeGeometryObject>(false);

            this.Container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            this.Container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);

            radius = this.Container.CreateParameter<float>("Radius", 0.1f);


            this.material = new DefferedMaterialPresetCache(this.Container);
            this.material.AttachInstance(this.instance);
            variableCache = new EffectVariableCache(instance);
        }

        /// <summary>
        /// The checks are independent, so one object that implements both interfaces clears both
        /// fields.
        /// </summary>
        private void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IParticleSystemObject)
            {
                particles = null;
            }
            if (instance is IComputeGeometryObject)
            {
                compute = null;
            }
        }

        /// <summary>
        /// Both checks can succeed for the same object, in which case it becomes both sources and
        /// the compute path is the one used.
        /// </summary>
        private void Sink_SubObjectConnected(object instance)
        {
            if (instance is IParticleSystemObject)
            {
                particles = (IParticleSystemObject)instance;
            }
            if (instance is IComputeGeometryObject)
            {
                compute = (IComputeGeometryObject)instance;
            }
        }

        /// <summary>
        /// Particles alone qualify only if they carry Normals, because PrepareRender binds the
        /// Normals view without checking; compute geometry qualifies on its own.
        /// </summary>
        protected override bool CanRender
        {
            get
            {
                return (particles != null && particles.Particles.ReaderContext.HasAttribute(ParticleAttribute.Normals))
                    || compute != null;
            }
        }

        protected override void SelectTechnique()
        {
            // The shadow hint is checked first and overrides the color choice.
            if (settings.RenderHint == eRenderHint.Shadow)
            {
                currentPass = variableCache.RenderShadow;
                return;
            }

            // The color pass is used only for the particle source with a Color attribute; compute
            // geometry always falls through to RenderSimple, since its branch in PrepareRender
            // binds no color buffer.
            if (particles != null && particles.Particles.ReaderContext.HasAttribute(ParticleAttribute.Color) && compute == null)
            {
                currentPass = variableCache.RenderColor;
                return; 
            }
            currentPass = variableCache.RenderSimple;
        }

        protected override void PrepareRender()
        {
            variableCache.Radius.Set(radius.Value);

            material.Apply();

            // The compute branch binds positions and normals from the geometry's vertex buffers
            // and sets HasSize to false, because this path binds no per-point size.
            if (compute != null)
            {
                variableCache.PositionBuffer.SetResource(compute.Geometry.Vertices.PositionBuffer.ShaderView);
                variableCache.NormalBuffer.SetResource(compute.Geometry.Vertices.NormalsBuffer.ShaderView);
                variableCache.HasSize.Set(false);
            }
            else
            {
                // This branch runs only when compute is null, and CanRender then guarantees that
                // particles is set and has Normals.
                variableCache.PositionBuffer.SetResource(particles.Particles.ReaderContext.GetShaderView(ParticleAttribute.Position));
                variableCache.NormalBuffer.SetResource(particles.Particles.ReaderContext.GetShaderView(ParticleAttribute.Normals));
                if (particles.Particles.ReaderContext.HasAttribute(ParticleAttribute.Color))
                {
                    variableCache.ColorBuffer.SetResource(particles.Particles.ReaderContext.GetShaderView(ParticleAttribute.Color));
                }

                // HasSize is always written, so no value is carried over from a previous frame
                // that used a different source.
                bool hasSize = particles.Particles.ReaderContext.HasAttribute(ParticleAttribute.Size);
                variableCache.HasSize.Set(hasSize);
                if (hasSize)
                {
                    variableCache.SizeBuffer.SetResource(particles.Particles.ReaderContext.GetShaderView(ParticleAttribute.Size));
                }
            }
        }



        /// <summary>
        /// Updates every connected source, including one that goes unused while the other is in
        /// use.
        /// </summary>
        protected override void DoUpdate(SeldaVik.DX11.Interfaces.IRenderObject parent, SceneGraphSettings settings)
        {
            if (particles != null)
            {
                particles.Update(this, settings);
            }
            if (compute != null)
            {
                compute.Update(this, settings);
            }
        }

        protected override bool AutoSelectTechnique
        {
            get { return false; }
        }

        public override void DrawGeometry(Matrix world)
        {
            settings.ApplyWorldMatrix(world);
            settings.UpdateWorldMatrices(instance, cache);

            // Compute geometry is drawn as a point list; the pass is applied after the geometry is
            // bound and its draw call is generated.
            if (compute != null)
            {
                compute.Geometry.Bind(RenderContext, SharpDX.Direct3D.PrimitiveTopology.PointList);
                compute.Geometry.GenerateDrawCall(RenderContext, 1);

                currentPass.Apply(RenderContext);
                compute.Geometry.Draw(RenderContext);
            }
            else
            {
                ParticleReaderContext pcontext = particles.Particles.ReaderContext;
                if (pcontext.HasSelection)
                {
                    pcontext.Selection.BindSelection(instance);
                }
                // UseLookup is set before currentPass is applied, so the selection flag for this
                // draw is in place when the pass is applied.
                variableCache.UseLookup.Set(pcontext.HasSelection);

                particles.Particles.ReaderContext.NullDrawer.Bind(RenderContext);
                currentPass.Apply(RenderContext);
                particles.Particles.ReaderContext.NullDrawer.Draw(RenderContext);
            }
        }

        /// <summary>
        /// Each variable is resolved by semantic and each technique by name, taking pass 0 only.
        /// </summary>
        private class EffectVariableCache
        {
            public EffectMatrixVariable World;
            public EffectMatrixVariable View;
            public EffectMatrixVariable ViewProjection;
            public EffectMatrixVariable ViewInverse;

            public EffectScalarVariable Radius;
            public EffectScalarVariable HasSize;
            public EffectScalarVariable UseLookup;


            public EffectShaderResourceVariable SelectionCountBuffer;
            public EffectShaderResourceVariable SelectionIdBuffer;

            public EffectShaderResourceVariable PositionBuffer;
            public EffectShaderResourceVariable NormalBuffer;
            public EffectShaderResourceVariable ColorBuffer;
            public EffectShaderResourceVariable NormalsBuffer;
            public EffectShaderResourceVariable SizeBuffer;

            public EffectPass RenderShadow;
            public EffectPass RenderSimple;
            public EffectPass RenderColor;

            public EffectVariableCache(FeralTic.DX11.EffectInstance e)
            {
                World = e.GetVariableBySemantic("WORLD").AsMatrix();
                View = e.GetVariableBySemantic("VIEW").AsMatrix();
                ViewProjection = e.GetVariableBySemantic("VIEWPROJECTION").AsMatrix();
                ViewInverse = e.GetVariableBySemantic("VIEWINVERSE").AsMatrix();

                Radius = e.GetVariableBySemantic("RADIUS").AsScalar();
                HasSize = e.GetVariableBySemantic("HASSIZE").AsScalar();
                UseLookup = e.GetVariableBySemantic("USELOOKUP").AsScalar();

                SelectionCountBuffer = e.GetVariableBySemantic("SELECTIONCOUNTBUFFER").AsShaderResource();
                SelectionIdBuffer = e.GetVariableBySemantic("SELECTIONIDBUFFER").AsShaderResource();

                PositionBuffer = e.GetVariableBySemantic("POSITIONBUFFER").AsShaderResource();
                NormalBuffer = e.GetVariableBySemantic("NORMALBUFFER").AsShaderResource();
                ColorBuffer = e.GetVariableBySemantic("COLORBUFFER").AsShaderResource();
                NormalsBuffer = e.GetVariableBySemantic("NORMALSBUFFER").AsShaderResource();
                SizeBuffer = e.GetVariableBySemantic("SIZEBUFFER").AsShaderResource();

                RenderShadow = e.Effect.GetTechniqueByName("RenderShadow").GetPassByIndex(0);
                RenderSimple = e.Effect.GetTechniqueByName("RenderSimple").GetPassByIndex(0);
                RenderColor = e.Effect.GetTechniqueByName("RenderColor").GetPassByIndex(0);
            }
        }
    }
}
