/*
 * Builds a potential volume from a particle system's positions in one compute pass, at most once
 * per frame, and exposes it as an SDF resource. Update refreshes the particle system, clamps how
 * many particles are used, and binds positions, transform, potential and the volume to the shader.
 * It then dispatches over the volume. The begin-frame handler clears the updated flag, and a
 * resolution change recreates the volume at the new size.
 */
using System;
using System.Linq;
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
    [SceneGraphNodeAttribute(Name = "ParticlesPotential", Category = "Volumes", SubCategory = "", SystemName = "flt.dx11.particlespotentialfield")]
    public class ParticlesFieldBuilderNode : ISceneGraphNodeInstance, ISdfResource
    {
        INodeParameter<int> resx;
        INodeParameter<int> resy;
        INodeParameter<int> resz;
        INodeParameter<int> maxmetaballs;
        INodeParameter<float> potential;

        GenericHandler<IParticleSystemObject> particlesHandler;
        GenericHandler<ITransformObject> transformHandler;

        EffectInstance shader;
        DX11RenderTexture3D volumeTarget;
        

        /// <summary>
        /// Reset at each frame start and set at the end of Update, limiting the dispatch to once
        /// per frame; it stays unset when no particle system is connected.
        /// </summary>
        bool updated = false;

        ISceneGraphNodeContainer Container { get; set; }
        RenderContext RenderContext { get; set; }

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.Container = container;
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

            // Caps the count passed as METABALLSCOUNT; the position buffer bound to the shader is
            // not shortened.
            maxmetaballs = container.CreateParameter<int>("Max Metaballs", 512);


            // Matches the default 64 resolution; ResChanged replaces this volume with one sized
            // from the parameters.
            volumeTarget = new DX11RenderTexture3D(container.RenderDevice, 64, 64, 64, SharpDX.DXGI.Format.R32_Float);


            shader = ShaderManager.Instance.GetShaderInstance(container.RenderDevice, "csg.ParticlesToVolume");
        }

        void Context_OnBeginFrame(object sender, EventArgs e)
        {
            updated = false;
        }

        void ResChanged(object sender, EventArgs e)
        {
            // The old volume is disposed before being replaced; for example, setting Res Z to 32
            // yields a 64x64x32 volume.
            if (this.volumeTarget != null)
            {
                this.volumeTarget.Dispose();
            }


            volumeTarget = new DX11RenderTexture3D(Container.RenderDevice, resx.Value, resy.Value, resz.Value, SharpDX.DXGI.Format.R32_Float);
        }

        public void Update(IRenderObject parent, SeldaVik.DX11.SceneGraph.SceneGraphSettings settings)
        {
            if (!particlesHandler.HasInterface)
            {
                return;
            }

            Matrix rtransform = Matrix.Identity;
            if (transformHandler.HasInterface)
            {
                rtransform = transformHandler.Interface.Matrix;
            }

            // Brings the particle data up to date before reading the particle count and the position
            // buffer.
            particlesHandler.Interface.Update(parent, settings);

            ParticleSystem ps = particlesHandler.Interface.Particles;
            // For example, 1000 particles with Max Metaballs at 512 gives 512, and 100 particles
            // gives 100.
            int pcount = Math.Min(maxmetaballs.Value, ps.ReaderContext.ParticleCount);

            RenderContext rc = settings.RenderContext;
            if (!updated)
            {

                // Reciprocal cell count per axis, for example 1/64 = 0.015625.
                Vector3 invg = new Vector3(1.0f / volumeTarget.Width, 1.0f / volumeTarget.Height, 1.0f / volumeTarget.Depth);

                
                shader.SetBySemantic("POTENTIAL", potential.Value);
                shader.SetBySemantic("TRANSFORM", rtransform);

                shader.SetBySemantic("RWVOLUMETEXTURE", volumeTarget.UnorderedView); 
                shader.SetBySemantic("INVGRIDSIZE", invg);
                shader.SetBySemantic("METABALLSBUFFER", ps.ReaderContext.GetShaderView(ParticleAttribute.Position));
                shader.SetBySemantic("METABALLSCOUNT", pcount);
        

                shader.ApplyPass(rc, 0);

                // Rounds up to whole 4x4x4 groups; a volume 70 cells wide dispatches (70 + 3) / 4
                // = 18 groups on X.
                rc.Context.Dispatch((volumeTarget.Width + 3) / 4, (volumeTarget.Height + 3) / 4, (volumeTarget.Depth + 3) / 4);

                rc.CleanUpCS();


            }

            updated = true;

        }

        public void Dispose()
        {
            if (this.Container != null)
            {
                this.Container.Context.OnBeginFrame -= Context_OnBeginFrame;
            }
            if (this.volumeTarget != null)
            {
                this.volumeTarget.Dispose();
                // Nulling the field makes a second Dispose call skip the disposal.
                this.volumeTarget = null;
            }
            
        }

        /// <summary>
        /// ResChanged replaces the returned volume, so callers should not hold on to an earlier
        /// object.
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
