/*
 * Emits a fixed number of particles along splines with a compute shader. The node tracks the
 * spline object connected to its sink, and in UpdateProperties it refreshes that object and hands
 * its spline set to the emitter. DoEmit sends the spline layout, the current and previous control
 * point buffers, a random float table and a jitter table, each with a per-emit offset. It then
 * applies the color pass or the plain pass and dispatches enough groups of 32 to cover Count. The
 * result is reported as Count, with nothing read back from the GPU.
 */
using System;

using SeldaVik.Rendering.Splines;
using EvveTo.Particles;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SharpDX;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.Interfaces;
using SeldaVik.API;

namespace SeldaVik.DX11.Nodes
{
    public class SplineEmitter : AbstractParticleEmitter<SplineEmitter.SplineEmitterProperties>
    {
        public class SplineEmitterProperties : ParticleEmitterProperties
        {

            /// <summary>
            /// Count is both the particle count returned by DoEmit and the basis of the dispatch
            /// size; it defaults to zero, which dispatches nothing.
            /// </summary>
            public int Count { get; set; }

            public float VelocityScale { get; set; }

            public Color4 Color { get; set; }

            /// <summary>
            /// The range is sent as UvMin together with the inverse of its width; the default range
            /// of 0 to 1 gives an inverse of 1.
            /// </summary>
            public float UvMin { get; set; }
            public float UvMax { get; set; }

            public Vector3 TangentScale { get; set; }
            public float LerpTangentVelocity { get; set; }

            /// <summary>
            /// JitterAmount is sent per axis as JITTERSCALE; JitterOffset is used only when
            /// RandomizeJitter is false.
            /// </summary>
            public Vector3 JitterAmount { get; set; }
            public int JitterOffset { get; set; }
            public bool RandomizeJitter { get; set; }

            public SplineEmitterProperties()
            {
                VelocityScale = 1.0f;
                Color = Color4.White;
                UvMax = 1.0f;
                UvMin = 0.0f;
                TangentScale = Vector3.Zero;
                LerpTangentVelocity = 0;
                JitterAmount = Vector3.Zero;
            }
        }


        /// <summary>
        /// Provides the spline count, the control points per spline and the current and previous
        /// position buffers; when it is null, DoEmit does not run.
        /// </summary>
        public ISplineGenerator Splines { get; set; }

        /// <summary>
        /// r picks the random-table offset and rnd picks the jitter offset; each is drawn again on
        /// every emit that uses it.
        /// </summary>
        private Random r = new Random();
        private Random rnd = new Random();
        
        private DX11StructuredBuffer uvs;
        private float[] uvarray;
        private DX11StructuredBuffer jitter;

        protected override string ShaderName { get { return "SplineEmitter"; } }

        public SplineEmitter()
        {
            Properties = new SplineEmitterProperties();
        }

        /// <summary>
        /// If the float table already exists, it is disposed and recreated; the jitter table is
        /// then created from a separate generator call.
        /// </summary>
        private void UpdateBuffers()
        {
            if (uvs != null)
            {
                uvs.Dispose();
                uvs = null;
            }

            // The float table holds 1024 * 1000 = 1,024,000 entries, and the host copy stays in
            // uvarray.
            uvarray = new float[1024 * 1000];
            SeldaVik.Core.Maths.Generators.RandomGenerator.GenerateFloat(uvarray, 8, 1f, 0.5f);
            uvs = DX11StructuredBuffer.CreateImmutable(device, uvarray);

            var ja = SeldaVik.Core.Maths.Generators.RandomGenerator.GenerateVector3(64 * 1024, 0, 1f);
            jitter = DX11StructuredBuffer.CreateImmutable(device, ja);
        }

        protected override void OnInitialize()
        {
            // Both caches read from ShaderInstance, so the shader instance must exist by this
            // point.
            UpdateBuffers();
            variableCache = new VariableCache(ShaderInstance);
            particleVariableCache = new ParticleEffectBinderCache(ShaderInstance);
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            uvs.Dispose();
            jitter.Dispose();
        }

        /// <summary>
        /// Unlike the pixel emitter's cache, passes here are taken by technique name, so DoEmit can
        /// apply either one without selecting a technique first.
        /// </summary>
        private class VariableCache
        {
            public EffectVectorVariable Color;
            public EffectScalarVariable Count;
            public EffectScalarVariable SplineCount;
            public EffectScalarVariable ControlPointsPerSpline;
            public EffectScalarVariable VelocityScale;
            public EffectVectorVariable TangentScale;
            public EffectScalarVariable LerptangentVelocity;

            public EffectScalarVariable UvMin;
            public EffectScalarVariable UvInvRange;

            public EffectShaderResourceVariable ControlPointsBuffer;
            public EffectShaderResourceVariable PreviousControlPointsBuffer;

            public EffectShaderResourceVariable RandomBuffer;
            public EffectScalarVariable RandomCount;
            public EffectScalarVariable RandomOffset;

            public EffectShaderResourceVariable JitterBuffer;
            public EffectVectorVariable JitterScale;
            public EffectScalarVariable JitterCount;
            public EffectScalarVariable JitterOffset;

            public EffectPass EmitColorPass;
            public EffectPass EmitPass;
            
            public VariableCache(EffectInstance e)
            {
                Color = e.GetVariableBySemantic("EMITCOLOR").AsVector();
                Count = e.GetVariableBySemantic("EMITTERCOUNT").AsScalar();
                SplineCount = e.GetVariableBySemantic("SPLINECOUNT").AsScalar();
                ControlPointsPerSpline = e.GetVariableBySemantic("CONTROLPOINTSPERSPLINE").AsScalar();
                VelocityScale = e.GetVariableBySemantic("VELOCITYSCALE").AsScalar();
                TangentScale = e.GetVariableBySemantic("TANGENTSCALE").AsVector();
                LerptangentVelocity = e.GetVariableBySemantic("LERPTANGENTVELOCITY").AsScalar();
                UvMin = e.GetVariableBySemantic("UVMIN").AsScalar();
                UvInvRange = e.GetVariableBySemantic("UVINVRANGE").AsScalar();

                ControlPointsBuffer = e.GetVariableBySemantic("CONTROLPOINTSBUFFER").AsShaderResource();
                PreviousControlPointsBuffer = e.GetVariableBySemantic("PREVIOUSCONTROLPOINTSBUFFER").AsShaderResource();

                RandomBuffer = e.GetVariableBySemantic("RANDOMBUFFER").AsShaderResource();
                RandomCount = e.GetVariableBySemantic("RANDOMCOUNT").AsScalar();
                RandomOffset = e.GetVariableBySemantic("RANDOMOFFSET").AsScalar();

                JitterBuffer = e.GetVariableBySemantic("JITTERBUFFER").AsShaderResource();
                JitterScale = e.GetVariableBySemantic("JITTERSCALE").AsVector();
                JitterCount = e.GetVariableBySemantic("JITTERCOUNT").AsScalar();
                JitterOffset = e.GetVariableBySemantic("JITTEROFFSET").AsScalar();

                EmitColorPass = e.Effect.GetTechniqueByName("EmitColor").GetPassByIndex(0);
                EmitPass = e.Effect.GetTechniqueByName("Emit").GetPassByIndex(0);
            }
        }

        private VariableCache variableCache;
        private ParticleEffectBinderCache particleVariableCache;

        protected override ParticleEmitterResult DoEmit(RenderContext context, ParticleEmitterContext emitterContext)
        {
            // Without a spline source, nothing is bound or dispatched.
            if (Splines == null)
                return ParticleEmitterResult.DidNotRun();

            ParticleAttribute attributes = ParticleAttribute.Position | ParticleAttribute.Velocity | ParticleAttribute.Normals;

            emitterContext.ApplyCountBuffer(ShaderInstance);
            // The particle buffers are bound through the binder cache created in OnInitialize
            // instead of the effect instance.
            emitterContext.BindForWrite(particleVariableCache, attributes, false);

            variableCache.Count.Set(Properties.Count);
            variableCache.SplineCount.Set(Splines.SplineCount);
            variableCache.ControlPointsPerSpline.Set(Splines.ControlPointPerSpline);
            variableCache.VelocityScale.Set(Properties.VelocityScale);
            variableCache.TangentScale.Set(Properties.TangentScale);
            variableCache.LerptangentVelocity.Set(Properties.LerpTangentVelocity);
            variableCache.UvMin.Set(Properties.UvMin);
            // For example, UvMin 0.25 and UvMax 0.75 send 1 / 0.5 = 2; equal values make this
            // float division return infinity instead of throwing.
            variableCache.UvInvRange.Set(1.0f / (Properties.UvMax - Properties.UvMin));

            variableCache.ControlPointsBuffer.SetResource(Splines.PositionBuffer.ShaderView);
            variableCache.PreviousControlPointsBuffer.SetResource(Splines.PreviousPositionBuffer.ShaderView);

            variableCache.RandomBuffer.SetResource(uvs.ShaderView);
            variableCache.RandomCount.Set(uvs.ElementCount);
            // A new offset from 0 to 49,999 on each emit moves where reading starts in the
            // 1,024,000-entry table, so consecutive emits usually start at different entries.
            variableCache.RandomOffset.Set(r.Next(0, 50000));

            variableCache.JitterScale.Set(Properties.JitterAmount);
            variableCache.JitterBuffer.SetResource(jitter.ShaderView);
            variableCache.JitterCount.Set(jitter.ElementCount);
            // With RandomizeJitter set, a fresh offset from 0 to 49,999 replaces the fixed
            // JitterOffset on every emit.
            if (Properties.RandomizeJitter)
                variableCache.JitterOffset.Set(rnd.Next(0, 50000));
            else
                variableCache.JitterOffset.Set(Properties.JitterOffset);
            
            // All variables are set before a pass is applied, because Apply commits the current
            // values; the color pass also needs EMITCOLOR.
            if (emitterContext.HasAttribute(ParticleAttribute.Color))
            {
                variableCache.Color.Set(new Color4(Properties.Color));
                attributes |= ParticleAttribute.Color;
                variableCache.EmitColorPass.Apply(context.Context);
            }
            else
            {
                variableCache.EmitPass.Apply(context.Context);
            }

            //Dispatch
            var splineCloudDispatch = (Properties.Count + 31) / 32;
            context.Context.Dispatch(splineCloudDispatch, 1, 1);


            // Compute-stage resources are released after the dispatch.
            context.CleanUpCS();

            // The count comes from Count on the CPU, not from a GPU counter.
            return ParticleEmitterResult.Static((uint)Properties.Count);
        }

    }

    [SeldaVik.API.DX11.SceneGraphNodeAttribute(SystemName = "flt.dx11.sg.particles.emit.spline", Category = "Particles", SubCategory = "Emitters", Name = "SplineEmitter")]
    public class SplineEmitterNode : AbstractParticleEmitterNode<SplineEmitter>
    {
        private ISplineGeometryObject resource;

        protected override void InitializeBehaviour(FeralTic.DX11.RenderDevice device)
        {
            Emitter = new SplineEmitter();
            Emitter.Initialize(device, EffectManager.Instance);

            // AddHandler registers the spline interface on the container, and the connect events
            // below keep the most recently connected object in resource.
            Container.AddHandler<ISplineGeometryObject>(false);
            Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;

            Container.RegisterProperties<SplineEmitter.SplineEmitterProperties>(Emitter.Properties);

            // Returns true only when the emitter is enabled and a spline object is connected; the
            // object is updated before its Splines are read.
            Emitter.UpdateProperties = () =>
            {
                if (resource != null)
                {
                    resource.Update(null, null);
                    Emitter.Splines = resource.Splines;
                }

                return Emitter.Properties.Enabled && resource != null;
            };
        }

        /// <summary>
        /// Any disconnect clears resource, no matter which object left.
        /// </summary>
        private void Sink_SubObjectDisconnected(object instance)
        {
            resource = null;
        }

        private void Sink_SubObjectConnected(object instance)
        {
            resource = (ISplineGeometryObject)instance;
        }
    }
}
