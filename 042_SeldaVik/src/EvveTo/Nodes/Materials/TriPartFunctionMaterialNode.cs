/*
 * Deferred material node that draws particles from a connected particle system. Its effect is
 * built from four function slots: vertex displacement, instance displacement, vertex material and
 * pixel material. It compiles its effect at runtime and passes the instance and cache to the base
 * class on each Compiled event. Only the particle system connection is tracked, and CanRender
 * keeps rendering off until one is present. DrawGeometry draws through the particle reader's null
 * drawer as a point list. PrepareRender binds the particle positions as the vertex position buffer
 * and a single zero position as the instance buffer.
 */
using EvveTo.Particles;
using EvveTo.Nodes.Materials;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.Core.DX11.Rendering.ComputeGeometry;
using SeldaVik.Nodes.DX11.SceneGraph;
using SeldaVik.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SharpDX;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvveTo.Nodes.Materials
{
    [SceneGraphNode(Name = "TriPart", Category = "Materials", SubCategory = "Deffered", SystemName = "flt.dx11.sg.dmat.itripart")]
    public class TriPartFunctionMaterialNode : AbstractMaterialNode
    {
        DefferedMaterialPreset material;

        INodeParameter<bool> flatnorm;

        MultiFunctionHandler<IHandlerElement> shaderCode;

        IParticleSystemObject particlesystem;
 
        IFaceColorizer faceColorizer = null;

        protected override string EffectName
        {
            get { return "deffered.materials.BufferInstanced"; }
        }

        protected override void OnInitialize()
        {
            Container.AddHandler<IComputeGeometryObject>(false);
            Container.AddHandler<IParticleSystemObject>(false);
            Container.AddHandler<IInstancedPositionBuffer>(false);
            Container.AddHandler<ISplineGeometryObject>(false);
            Container.AddHandler<IFaceColorizer>(false);


            Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;

            material = new DefferedMaterialPreset(this.Container);

            flatnorm = Container.CreateParameter<bool>("Flat Normals", false);
            flatnorm.ValueChanged += new EventHandler(flatnorm_ValueChanged);

            shaderCode = new MultiFunctionHandler<IHandlerElement>();
            shaderCode.Compiled += new EventHandler(shaderCode_Compiled);
            // Each element replaces its placeholder include in the effect code with the connected
            // builder's function name; for example, "#include <PixelMaterial.fxh>" becomes the
            // name of the pixel material function.
            shaderCode.Initialize(this.Container, this.EffectName, new IHandlerElement[] { 
                    new MultiHandlerElement<DisplaceVertexBuilder>(this.Container, "DISPLACE_VERTEX", 
                        (code,func) => code.Replace("#include <displaceVertex.fxh>", func.FunctionName) ),

                    new MultiHandlerElement<DisplaceInstanceBuilder>(this.Container, "DISPLACE_INSTANCE", 
                        (code,func) => code.Replace("#include <displaceInstance.fxh>", func.FunctionName) ),

                    new MultiHandlerElement<VertexMaterialBuilder>(this.Container, "VERTEX_MATERIAL", 
                        (code,func) => code.Replace("#include <VertexMaterial.fxh>", func.FunctionName) ),

                    new MultiHandlerElement<PixelMaterialBuilder>(this.Container, "PIXEL_MATERIAL", 
                        (code,func) => code.Replace("#include <PixelMaterial.fxh>", func.FunctionName) ), });



            // One-element buffer holding (0,0,0), bound on every render as the instance positions.
            var vectors = new Vector3[] { Vector3.Zero };
            identityBuffer = DX11StructuredBuffer.CreateImmutable<Vector3>(this.RenderDevice, vectors);

            shaderCode.ForceRebuild();
        }

        /// <summary>
        /// SetMacros receives the full list each time. For example, Flat Normals on with no face
        /// colorizer gives just FLAT_NORMALS=1; with both, the list is FLAT_NORMALS=1 and
        /// FACE_MATERIAL=1; with neither, it is empty.
        /// </summary>
        void PushMacros()
        {
            List<ShaderMacro> macro = new List<ShaderMacro>();
            if (flatnorm.Value)
            {
                macro.Add(new ShaderMacro("FLAT_NORMALS", "1"));
            }

            if (faceColorizer != null)
            {
                macro.Add(new ShaderMacro("FACE_MATERIAL", "1"));
                faceColorizer.Recompile(shaderCode.Macros.ToArray());
            }

            shaderCode.SetMacros(macro.ToArray());
        }

        void flatnorm_ValueChanged(object sender, EventArgs e)
        {
            PushMacros();
        }


        /// <summary>
        /// The cache follows the effect only when it compiled, while instance is updated on every
        /// Compiled event.
        /// </summary>
        void shaderCode_Compiled(object sender, EventArgs e)
        {
            if (shaderCode.Effect.IsCompiled)
            {
                cache.Initialize(shaderCode.Effect);
            }

            instance = shaderCode.ShaderInstance;
        }

        /// <summary>
        /// Unless a particle system is connected, the base OnRender stops before PrepareRender and
        /// DrawGeometry.
        /// </summary>
        protected override bool CanRender
        {
            get { return this.particlesystem != null; }
        }

        protected override bool NeedGeometry { get { return false; } }

        protected override bool StaticShader
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Only particle system connections are stored here; the other registered input types set
        /// no field in this class.
        /// </summary>
        private void Sink_SubObjectConnected(object instance)
        {
            if (instance is IParticleSystemObject)
            {
                particlesystem = (IParticleSystemObject)instance;
            }
        }

        private void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IParticleSystemObject)
            {
                particlesystem = null;
            }
        }

        DX11StructuredBuffer identityBuffer;

        /// <summary>
        /// Particle positions go to POSITIONBUFFER, while INSTANCEPOSITIONBUFFER always receives
        /// the one-element zero buffer.
        /// </summary>
        protected override void PrepareRender()
        {
            if (particlesystem != null)
            {
                instance.SetBySemantic("POSITIONBUFFER", particlesystem.Particles.ReaderContext.GetShaderView(ParticleAttribute.Position));
            }

            instance.SetBySemantic("INSTANCEPOSITIONBUFFER", identityBuffer.ShaderView);

            material.ApplySemantic(instance);

            shaderCode.Apply();
        }

        protected override bool AutoSelectTechnique
        {
            get { return false; }
        }

        /// <summary>
        /// Pass 0 of ApplyVertex is applied first. Since RenderHint holds a single value, at most
        /// one of the following techniques is then applied.
        /// </summary>
        private void Apply(SceneGraphSettings settings,RenderContext context)
        {
            instance.SelectTechnique("ApplyVertex");
            instance.ApplyPass(context, 0);

            if (settings.RenderHint==eRenderHint.Shadow)
            {
                instance.SelectTechnique("RenderShadow");
                instance.ApplyPass(context, 0);
            }

            if (settings.RenderHint == eRenderHint.Forward)
            {
                instance.SelectTechnique("RenderForward");
                instance.ApplyPass(context, 0);
            }

            if (settings.RenderHint == eRenderHint.MRT)
            {
                instance.SelectTechnique("RenderMRT");
                instance.ApplyPass(context, 0);
            }
        }

        public override void DrawGeometry(Matrix world)
        {
            // Draws nothing until a particle system is connected. The world matrix comes from the
            // base OnRender or from a controller.
            if (particlesystem != null)
            {
                settings.World = world;
                settings.UpdateWorldMatrices(instance, cache);

                // The particle reader's null geometry is bound with no input layout, and
                // its topology is then forced to point list.
                particlesystem.Particles.ReaderContext.NullDrawer.Bind(this.RenderContext, null);
                this.RenderContext.Context.InputAssembler.PrimitiveTopology = PrimitiveTopology.PointList;
                Apply(settings, settings.RenderContext);
                particlesystem.Particles.ReaderContext.NullDrawer.Draw(this.RenderContext);
            }
        }

        /// <summary>
        /// The particle system is updated after the base hook, once per update when connected.
        /// </summary>
        protected override void DoUpdate(IRenderObject parent, SceneGraphSettings settings)
        {
            base.DoUpdate(parent, settings);

            if (particlesystem != null)
            {
                particlesystem.Update(this, settings);
            }
           
        }


    }
}
