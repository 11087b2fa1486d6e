/*
 * Material node that draws a compute-built mesh many times as instances. Each instance is placed
 * by a position from a connected particle system, position buffer or spline, or at a single zero
 * offset when none is connected. Its shader is assembled by a multi-function handler that splices
 * four connected functions (vertex displace, instance displace, vertex material, pixel material)
 * into the base effect in place of include lines, and the shader is rebuilt when the macros
 * change. Connection events fill or clear typed slots. PrepareRender binds buffers and material
 * values, DrawGeometry issues a point-list draw whose instance count matches the bound buffer, and
 * Apply chooses techniques by render hint. The compiled bytecode can be persisted and reloaded.
 */
using EvveTo.Particles;
using System;
using System.Collections.Generic;
using System.Linq;
using SeldaVik.API.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.API;
using SeldaVik.Core.DX11;
using SeldaVik.Core.DX11.Rendering.ComputeGeometry;
using FeralTic.DX11.Resources;
using SharpDX.Direct3D;
using SharpDX;

namespace EvveTo.Nodes.Materials
{
    [SceneGraphNode(Name = "MultiFunction", Category = "Materials", SubCategory = "Deffered", SystemName = "flt.dx11.sg.dmat.ibufferfunc")]
    public class InstancedBufferFunctionMaterialNode : AbstractMaterialNode, IBinaryPersistableNodeInstance
    {
        /// <summary>
        /// Include lines in the base effect source; the handler elements below replace each one
        /// with the name of the connected function.
        /// </summary>
        private const string DisplaceInstanceTag = "#include <displaceInstance.fxh>";
        private const string DisplaceVertexTag = "#include <displaceVertex.fxh>";
        private const string VertexMaterialTag = "#include <VertexMaterial.fxh>";
        private const string PixelMaterialTag = "#include <PixelMaterial.fxh>";

        private SeldaVik.Nodes.DX11.SceneGraph.DefferedMaterialPreset material;

        private INodeParameter<bool> flatnorm;


        /// <summary>
        /// Owns the generated effect. Its Compiled event refreshes the inherited instance and cache
        /// fields, so those fields change whenever the code is rebuilt.
        /// </summary>
        MultiFunctionHandler<IHandlerElement> shaderCode;

        /// <summary>
        /// Slots filled by Sink_SubObjectConnected. Only compute is needed to render; the others
        /// are optional instance sources, ranked particles, then position buffer, then spline.
        /// </summary>
        private IComputeGeometryObject compute;
        private IInstancedPositionBuffer positionbuffer;
        private IParticleSystemObject particlesystem;
        private ISplineGeometryObject spline;
        private IFaceColorizer faceColorizer;

        /// <summary>
        /// One-element buffer holding Vector3.Zero. It is bound when no instance source is
        /// connected, so the shader still reads one position, and DrawGeometry matches it with an
        /// instance count of 1.
        /// </summary>
        DX11StructuredBuffer identityBuffer;

        protected override string EffectName
        {
            get { return "deffered.materials.BufferInstanced"; }
        }

        protected override void OnInitialize()
        {
            // Handlers are added as optional (false), so the node works before any of these inputs
            // is wired.
            Container.AddHandler<IComputeGeometryObject>(false);
            Container.AddHandler<IParticleSystemObject>(false);
            Container.AddHandler<IInstancedPositionBuffer>(false);
            Container.AddHandler<ISplineGeometryObject>(false);
            Container.AddHandler<IFaceColorizer>(false);

            // Connection events keep the typed slots in step with the wiring.
            Container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            Container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);

            material = new SeldaVik.Nodes.DX11.SceneGraph.DefferedMaterialPreset(Container);
            flatnorm = Container.CreateParameter("Flat Normals", false);
            // Toggling Flat Normals rebuilds the macro list and therefore the shader.
            flatnorm.ValueChanged += flatnorm_ValueChanged;

            shaderCode = new MultiFunctionHandler<IHandlerElement>();
            shaderCode.Compiled += shaderCode_Compiled;

            // Each element pairs a define name with a replacer. For example, with a
            // DISPLACE_VERTEX function connected, the line #include <displaceVertex.fxh> in the
            // code becomes that function's name.
            shaderCode.Initialize(Container,EffectName,
                  new MultiHandlerElement<DisplaceVertexBuilder>(Container, "DISPLACE_VERTEX",
                        (code,func)=>code.Replace(DisplaceVertexTag,func.FunctionName)
                        ),
                        new MultiHandlerElement<DisplaceInstanceBuilder>(Container, "DISPLACE_INSTANCE",
                        (code, func) => code.Replace(DisplaceInstanceTag, func.FunctionName)
                        ),
                           new MultiHandlerElement<VertexMaterialBuilder>(Container, "VERTEX_MATERIAL",
                        (code, func) => code.Replace(VertexMaterialTag, func.FunctionName)
                        ),
                           new MultiHandlerElement<PixelMaterialBuilder>(Container, "PIXEL_MATERIAL",
                        (code, func) => code.Replace(PixelMaterialTag, func.FunctionName)
                        )
                    );
            

            var identity = new Vector3[] { Vector3.Zero };
            identityBuffer = DX11StructuredBuffer.CreateImmutable<Vector3>(RenderDevice, identity);
            // Requested only after the elements, event handlers and identity buffer exist, so the
            // build sees the complete setup.
            shaderCode.ForceRebuild();
        }

        /// <summary>
        /// Rebuilds the whole macro list from scratch, so a macro drops out as soon as its
        /// condition is false. With flat normals on and a colorizer connected the list is
        /// FLAT_NORMALS=1, FACE_MATERIAL=1; with neither, it is empty.
        /// </summary>
        void PushMacros()
        {
            List<ShaderMacro> macros = new List<ShaderMacro>();

            if (flatnorm.Value)
            {
                macros.Add(new ShaderMacro("FLAT_NORMALS", "1"));
            }

            if (faceColorizer != null)
            {
                macros.Add(new ShaderMacro("FACE_MATERIAL", "1"));
                // The colorizer is recompiled with the new macro set that SetMacros below
                // passes to the handler.
                faceColorizer.Recompile(macros.ToArray());
            }

            shaderCode.SetMacros(macros.ToArray());
        }

        void flatnorm_ValueChanged(object sender, EventArgs e)
        {
            PushMacros();
        }
      

        void shaderCode_Compiled(object sender, EventArgs e)
        {
            // The semantic cache is reinitialized only for a compiled effect, but instance is
            // taken from the handler either way.
            if (shaderCode.Effect.IsCompiled)
            {
                cache.Initialize(shaderCode.Effect);
            }
            instance = shaderCode.ShaderInstance;
        }



        /// <summary>
        /// Only compute geometry is required; a missing instance source falls back to the identity
        /// buffer.
        /// </summary>
        protected override bool CanRender
        {
            get { return compute != null; }
        }

        /// <summary>
        /// Vertex data comes from the compute object's position and normal buffers, which
        /// PrepareRender binds.
        /// </summary>
        protected override bool NeedGeometry
        {
            get { return false; }
        }

        protected override bool StaticShader
        {
            get { return false;  }
        }

        /// <summary>
        /// The checks are independent, so one object implementing several interfaces fills several
        /// slots. A face colorizer also changes the macro set, which is why PushMacros runs.
        /// </summary>
        void Sink_SubObjectConnected(object instance)
        {
            if (instance is IComputeGeometryObject)
            {
                compute = instance as IComputeGeometryObject;
            }
            if (instance is IParticleSystemObject)
            {
                particlesystem = instance as IParticleSystemObject;
            }
            if (instance is IInstancedPositionBuffer)
            {
                positionbuffer = instance as IInstancedPositionBuffer;
            }
            if (instance is ISplineGeometryObject)
            {
                spline = instance as ISplineGeometryObject;
            }
            if (instance is IFaceColorizer)
            {
                faceColorizer = instance as IFaceColorizer;
                PushMacros();
            }
        }
        /// <summary>
        /// Clears the slot for each interface the departing object implements. Dropping the
        /// colorizer pushes macros again so FACE_MATERIAL is removed.
        /// </summary>
        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IComputeGeometryObject)
            {
                compute = null;
            }
            if (instance is IParticleSystemObject)
            {
                particlesystem = null;
            }
            if (instance is IInstancedPositionBuffer)
            {
                positionbuffer = null;
            }
            if (instance is ISplineGeometryObject)
            {
                spline = null;
            }
            if (instance is IFaceColorizer)
            {
                faceColorizer = null;
                PushMacros();
            }
        }




        protected override void PrepareRender()
        {

          
            // Uses the same precedence as DrawGeometry: particle positions, then position buffer,
            // then spline positions, then the identity buffer. This keeps the bound buffer matched
            // to the instance count used for the draw.
            if (particlesystem != null)
            {
                instance.SetBySemantic("INSTANCEPOSITIONBUFFER", particlesystem.Particles.ReaderContext.GetShaderView(ParticleAttribute.Position));
              
            }
            else if (positionbuffer != null)
            {
                instance.SetBySemantic("INSTANCEPOSITIONBUFFER", positionbuffer.PositionBuffer.ShaderView);
            }
            else if (spline != null)
            {
                instance.SetBySemantic("INSTANCEPOSITIONBUFFER", spline.Splines.PositionBuffer.ShaderView);
            }
            else {
                instance.SetBySemantic("INSTANCEPOSITIONBUFFER", identityBuffer.ShaderView);
            }

            // Per-vertex positions and normals come from the compute geometry; this relies on
            // compute being connected, which CanRender reports.
            instance.SetBySemantic("POSITIONBUFFER", compute.Geometry.Vertices.PositionBuffer.ShaderView);
            instance.SetBySemantic("NORMALBUFFER", compute.Geometry.Vertices.NormalsBuffer.ShaderView);
            material.ApplySemantic(instance);
            shaderCode.Apply();



            // The colorizer is bound last, against the compute geometry and the container's render
            // context.
            if (faceColorizer != null)
            {
                faceColorizer.Bind(compute.Geometry, Container.RenderContext);
            }
        }

        /// <summary>
        /// False because Apply selects the techniques itself for each hint.
        /// </summary>
        protected override bool AutoSelectTechnique
        {
            get { return false; }
        }

        /// <summary>
        /// The vertex stage technique is applied first, then one output technique is chosen by
        /// render hint.
        /// </summary>
        private void Apply(SceneGraphSettings settings, FeralTic.DX11.RenderContext context)
        {
            instance.SelectTechnique("ApplyVertex");
            instance.ApplyPass(context, 0);

            // A hint other than Shadow, Forward or MRT gets only the ApplyVertex pass.
            if (settings.RenderHint == eRenderHint.Shadow)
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

        /// <summary>
        /// Does nothing without compute geometry. World matrices are written through the cache
        /// before any pass is applied.
        /// </summary>
        public override void DrawGeometry(SharpDX.Matrix world)
        {
            if (compute != null)
            {
                settings.World = world;
                settings.UpdateWorldMatrices(instance, cache);

                // Each branch sets the instance count from its source: the particle slots, or the
                // element count of the position or spline buffer.
                if (particlesystem != null)
                {
                    compute.Geometry.GenerateDrawCall(settings.RenderContext, particlesystem.Particles.ReaderContext.ParticleCount);
                    compute.Geometry.Bind(settings.RenderContext, PrimitiveTopology.PointList);
                    Apply(settings, settings.RenderContext);
                    compute.Geometry.Draw(settings.RenderContext);
                }
                else if (positionbuffer != null)
                {
                    compute.Geometry.GenerateDrawCall(settings.RenderContext, positionbuffer.PositionBuffer.ElementCount);
                    compute.Geometry.Bind(settings.RenderContext, PrimitiveTopology.PointList);
                    Apply(settings, settings.RenderContext);
                    compute.Geometry.Draw(settings.RenderContext);
                }
                else if (spline != null)
                {
                    var sp = spline;
                    compute.Geometry.GenerateDrawCall(settings.RenderContext, sp.Splines.PositionBuffer.ElementCount);
                    compute.Geometry.Bind(settings.RenderContext, PrimitiveTopology.PointList);
                    Apply(settings, settings.RenderContext);
                    compute.Geometry.Draw(settings.RenderContext);
                }
                else
                {
                    // One instance, matching the single element of identityBuffer bound in
                    // PrepareRender.
                    compute.Geometry.GenerateDrawCall(settings.RenderContext, 1);
                    compute.Geometry.Bind(settings.RenderContext, PrimitiveTopology.PointList);
                    Apply(settings, settings.RenderContext);
                    compute.Geometry.Draw(settings.RenderContext);
                }
            }
        }


        /// <summary>
        /// Updates every connected source each frame after the base update; the face colorizer is
        /// not updated here.
        /// </summary>
        protected override void DoUpdate(SeldaVik.DX11.Interfaces.IRenderObject parent, SeldaVik.DX11.SceneGraph.SceneGraphSettings settings)
        {
            base.DoUpdate(parent, settings);
            if(compute!=null)
                compute.Update(this, settings);
            if (particlesystem != null)
                particlesystem.Update(this, settings);
            if(positionbuffer!=null)
                positionbuffer.Update(this, settings);
         
            if (spline != null)
                spline.Update(this, settings);
        }


        /// <summary>
        /// Raw bytecode of the current generated effect, so a saved node can restore its shader
        /// without recompiling the functions.
        /// </summary>
        public byte[] PersistObject
        {
            get { return (byte[])(shaderCode.Effect.ByteCode); }
        }

        /// <summary>
        /// Rebuilds an effect from stored bytecode and hands it to the handler in place of a
        /// freshly compiled one.
        /// </summary>
        public void LoadObject(byte[] data)
        {
            var defeffect = FeralTic.DX11.DX11Effect.LoadFromByteCode(data);
            shaderCode.AssignEffect(defeffect);
        }

    }
}
