/*
 * Builds a potential volume from a particle system in three GPU passes, at most once per frame,
 * and exposes the result as an SDF resource. Update refreshes the particle system and draws one
 * vertex per particle with additive blending into a cleared texture array. A compute pass then
 * averages that array into positionTarget, and a second compute pass evaluates the potential from
 * those averages into the R32 volume. A resolution change recreates all three targets at one
 * shared size. The begin-frame handler clears the flag that limits the passes to one run per
 * frame.
 */
using System;
using SeldaVik.API.DX11;
using SeldaVik.API.Graph;
using SharpDX;
using SharpDX.Direct3D11;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.Core.DX11;
using EvveTo.Particles;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11;
using SeldaVik.API;
using SeldaVik.DX11.Interfaces;

namespace EvveTo.Nodes.Materials
{
    [SceneGraphNodeAttribute(Name = "PotentialField", Category = "Volumes", SubCategory = "Particles", SystemName = "flt.dx11.particlespotentialfieldfast")]
    public class FastParticlesFieldBuilderNode : ISceneGraphNodeInstance, ISdfResource
    {
        INodeParameter<int> resx;
        INodeParameter<int> resy;
        INodeParameter<int> resz;
        INodeParameter<float> potential;

        /// <summary>
        /// Update does nothing unless the particle handler has an interface; the transform handler
        /// is optional.
        /// </summary>
        GenericHandler<IParticleSystemObject> particlesHandler;
        GenericHandler<ITransformObject> transformHandler;

        EffectInstance shader;
        DX11NullDrawer nulldrawer;
        /// <summary>
        /// All three targets are created with the same dimensions, so the volume's Width, Height
        /// and Depth also size the dispatch that writes positionTarget.
        /// </summary>
        DX11RenderTextureArray arrayTarget;
        DX11RenderTexture3D positionTarget;

        DX11RenderTexture3D volumeTarget;
        RenderState state;

        /// <summary>
        /// Cleared at the start of every frame and set at the end of Update, so the GPU passes run
        /// at most once per frame however often Update is called.
        /// </summary>
        bool updated = false;

        ISceneGraphNodeContainer Container { get; set; }
        RenderContext RenderContext { get; set; }

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.Container = container;
            // This subscription is balanced by the unsubscribe in Dispose.
            this.Container.Context.OnBeginFrame += Context_OnBeginFrame;
            this.RenderContext = container.RenderContext;
            this.Container.BindInterface<ISdfResource>(this);

            
            particlesHandler = new GenericHandler<IParticleSystemObject>(container);
            transformHandler = new GenericHandler<ITransformObject>(container);
            potential = container.CreateParameter<float>("Potential", 0.1f);

            
            resx = container.CreateParameter<int>("Res X", 64);
            resx.ValueChanged += ResChanged;
            resy = container.CreateParameter<int>("Res Y", 64);
            resy.ValueChanged += ResChanged;
            resz = container.CreateParameter<int>("Res Z", 64);
            resz.ValueChanged += ResChanged;


            // The initial 64x64x64 size matches the default Res parameters, because ResChanged
            // runs only when one of them changes.
            volumeTarget = new DX11RenderTexture3D(container.RenderDevice, 64, 64, 64, SharpDX.DXGI.Format.R32_Float);
            arrayTarget = new DX11RenderTextureArray(Container.RenderDevice, 64, 64, 64, SharpDX.DXGI.Format.R32G32B32A32_Float, true);
            positionTarget = new DX11RenderTexture3D(container.RenderDevice, 64, 64, 64, SharpDX.DXGI.Format.R32G32B32A32_Float);

            shader = ShaderManager.Instance.GetShaderInstance(container.RenderDevice, "csg.WriteParticlesToVolume");
            nulldrawer = new DX11NullDrawer();

            // Additive blending makes particles written to the same texel accumulate instead of
            // overwriting each other, and culling and depth testing are off so those stages reject
            // nothing.
            state = new RenderState();
            state.Blend = container.RenderDevice.BlendStates.Additive;
            state.Rasterizer = container.RenderDevice.RasterizerStates.NoCullSolid;
            state.DepthStencil = container.RenderDevice.DepthStencilStates.Disabled;

        }

        void Context_OnBeginFrame(object sender, EventArgs e)
        {
            updated = false;
        }

        void ResChanged(object sender, EventArgs e)
        {

            // volumeTarget stands in as the check for all three targets, since the shown code
            // creates them together.
            if (this.volumeTarget != null)
            {
                this.arrayTarget.Dispose();
                this.volumeTarget.Dispose();
                if (this.positionTarget != null)
                {
                    this.positionTarget.Dispose();
                }
            }

            // Any single axis change rebuilds every target from all three current values; for
            // example, setting Res X to 128 gives 128x64x64 targets. The new targets hold no
            // computed data until an Update runs the passes.
            arrayTarget = new DX11RenderTextureArray(Container.RenderDevice, resx.Value, resy.Value, resz.Value, SharpDX.DXGI.Format.R32G32B32A32_Float, true);

            volumeTarget = new DX11RenderTexture3D(Container.RenderDevice, resx.Value, resy.Value, resz.Value, SharpDX.DXGI.Format.R32_Float);
            positionTarget = new DX11RenderTexture3D(Container.RenderDevice, resx.Value, resy.Value, resz.Value, SharpDX.DXGI.Format.R32G32B32A32_Float);
        }

        public void Update(IRenderObject parent, SeldaVik.DX11.SceneGraph.SceneGraphSettings settings)
        {
            // Without a connected particle system, updated is left as it was and the volume keeps
            // whatever it last held.
            if (!particlesHandler.HasInterface)
            {
                return;
            }

            Matrix rtransform = Matrix.Identity;
            if (transformHandler.HasInterface)
            {
                rtransform = transformHandler.Interface.Matrix;
            }

            // This runs on every call, even when the passes below are skipped, so the count and
            // position buffer read next come from the refreshed particle system.
            particlesHandler.Interface.Update(parent, settings);   
            ParticleSystem ps = particlesHandler.Interface.Particles;

            RenderContext rc = settings.RenderContext;
            if (!updated)
            {

                // Reciprocal cell count per axis, used by the potential pass; for example, 64
                // cells gives 0.015625.
                Vector3 invg = new Vector3(1.0f / volumeTarget.Width, 1.0f / volumeTarget.Height, 1.0f / volumeTarget.Depth);


                rc.ClearPipelineStages();

                // Clearing to black is required because the draw accumulates additively; otherwise
                // earlier frames' values would add up.
                rc.Context.ClearRenderTargetView(arrayTarget.RenderView, Color.Black);

                shader.SelectTechnique("WriteParticles");
                shader.SetBySemantic("SDFTRANSFORM", rtransform);
                shader.SetBySemantic("VOLUMESLICECOUNT", arrayTarget.ElementCount);
                shader.SetBySemantic("POSITIONBUFFER", ps.ReaderContext.GetShaderView(ParticleAttribute.Position));

                rc.RenderTargetStack.Push(arrayTarget);
                rc.RenderStateStack.Push(state);

                // No vertex or index buffers are bound, so the shader gets only the vertex count
                // from Draw and the positions in POSITIONBUFFER.
                nulldrawer.PrepareInputAssembler(rc, null);

                shader.ApplyPass(rc, 0);

                rc.Context.Draw(ps.ReaderContext.ParticleCount, 0);

                // Popping restores the previous render target and state, leaving the caller's
                // pipeline as it was.
                rc.RenderTargetStack.Pop();
                rc.RenderStateStack.Pop();

                shader.SelectTechnique("AverageToVolume");
                // The array filled by the draw is now read as a shader view, while positionTarget
                // is written through its unordered view.
                shader.SetBySemantic("PARTICLETEXTUREARRAY", arrayTarget.ShaderView);
                shader.SetBySemantic("RWAVERAGEPOSITIONTEXTURE", positionTarget.UnorderedView);
                shader.ApplyPass(rc, 0);
                // Thread groups cover 4x4x4 cells, for example 64/4 = 16 groups per axis. Sizes
                // that are not multiples of 4 round up, so the remainder cells are processed too.
                rc.Context.Dispatch((volumeTarget.Width + 3) / 4, (volumeTarget.Height + 3) / 4, (volumeTarget.Depth + 3) / 4);
                // Compute bindings are cleaned up here so that positionTarget, just written as an
                // unordered view, can be bound as an input in the next pass.
                rc.CleanUpCS();


                shader.SelectTechnique("EvaluatePotential");
                shader.SetBySemantic("INVGRIDSIZE", invg);
                shader.SetBySemantic("AVERAGEPOSITIONTEXTURE", positionTarget.ShaderView);
                shader.SetBySemantic("RWPOTENTIALTEXTURE", volumeTarget.UnorderedView);
                // The Potential parameter (default 0.1) is read again on each frame's pass.
                shader.SetBySemantic("POTENTIAL", potential.Value);

                shader.ApplyPass(rc, 0);
                rc.Context.Dispatch((volumeTarget.Width + 3) / 4, (volumeTarget.Height + 3) / 4, (volumeTarget.Depth + 3) / 4);
                rc.CleanUpCS();

            }

            updated = true;

        }

        /// <summary>
        /// Unsubscribing first stops frame events reaching a disposed node, and each resource is
        /// null-checked before disposal.
        /// </summary>
        public void Dispose()
        {
            if (this.Container != null)
            {
                this.Container.Context.OnBeginFrame -= Context_OnBeginFrame;
            }
            if (this.arrayTarget != null)
            {
                this.arrayTarget.Dispose();
            }
            if (this.volumeTarget != null)
            {
                this.volumeTarget.Dispose();
            }
            if (this.positionTarget != null)
            {
                this.positionTarget.Dispose();
            }
            if (this.shader != null)
            {
                this.shader.Dispose();
            }
        }

        /// <summary>
        /// ResChanged replaces this object whenever the resolution changes, so consumers should
        /// read the property each time rather than keep the texture.
        /// </summary>
        public IDxTexture3D DistanceVolume
        {
            get
            {
                return this.volumeTarget;
            }
        }

    }



}
