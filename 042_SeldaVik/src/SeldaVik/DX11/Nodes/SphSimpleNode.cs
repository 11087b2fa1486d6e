/*
 * SphSimple is a smoothed-particle fluid step that computes a density for each particle, then a
 * force from pressure and viscosity. The force is written to the particle system's force buffer.
 * AssignContainer loads four effect variants and creates the fluid parameters. On Apply one
 * variant is picked: a linked-list grid uses the linked-list shader; a HistoPyramid grid uses the
 * average or plain pyramid shader, depending on its Average flag; anything else uses the plain
 * shader. Kernel coefficients are recomputed on the CPU every call from mass, viscosity and
 * smoothing length. Two compute passes follow: Density writes a pooled scratch buffer, and Force
 * reads it back.
 */
using SharpDX;
using System;
using System.Collections.Generic;
using System.Linq;
using SharpDX.Direct3D11;
using FeralTic;
using FeralTic.DX11.Resources;
using FeralTic.Nodes.DX11;
using EvveTo.Particles;

using EvveTo;
using EvveTo.AssetCompiler;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Nodes.DX11.SceneGraph.Misc;
using SeldaVik.DX11.Behaviours;

namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNode(Name = "SphSimple", Category = "Particles", SubCategory="Behaviours" ,SystemName="flt.dx11.sg.particles.fx.sphsimple")]
    public class SphSimpleNode : ISceneGraphNodeInstance, IParticleBehaviourObject
    {
        /// <summary>
        /// Pi as a float, used in the kernel coefficients in Apply.
        /// </summary>
        private float XM_PI = (float)Math.PI;

        private FeralTic.DX11.RenderDevice device;
        private ISceneGraphNodeContainer container;
        private INodeParameter<bool> enabled;
        /// <summary>
        /// These parameter fields are public, unlike those of the other behaviours; Apply reads
        /// their current values on every call.
        /// </summary>
        public INodeParameter<float> g_fSmoothlen;
        public INodeParameter<float> g_fSmoothInnerlen;
        public INodeParameter<float> g_fPressureStiffness;
        public INodeParameter<float> g_fRestDensity;
        public INodeParameter<float> mass;
        public INodeParameter<float> visc;

        private FeralTic.DX11.EffectInstance shader;
        private FeralTic.DX11.EffectInstance linkShader;
        /// <summary>
        /// The pyramid variant; histoPyramidAvgShader below is chosen instead when the pyramid's
        /// Average flag is set.
        /// </summary>
        private FeralTic.DX11.EffectInstance histoPyramidShader;
        private FeralTic.DX11.EffectInstance histoPyramidAvgShader;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.container.BindInterface<IParticleBehaviourObject>(this);
            this.device = container.RenderDevice;

            this.shader = ShaderManager.Instance.GetShaderInstance(container.RenderDevice, "particles.compute.behaviours.SphSimple");
            this.linkShader = ShaderManager.Instance.GetShaderInstance(container.RenderDevice, "particles.compute.behaviours.SphLinkedList");
            this.histoPyramidShader = ShaderManager.Instance.GetShaderInstance(container.RenderDevice, "particles.compute.behaviours.SphHistoPyramid");
            this.histoPyramidAvgShader = ShaderManager.Instance.GetShaderInstance(container.RenderDevice, "particles.compute.behaviours.SphHistoPyramidAvg");
            this.g_fSmoothlen = container.CreateParameter<float>("Smooth Length", 0.012f);
            this.g_fSmoothInnerlen = container.CreateParameter<float>("Inner Length",0.006f);
            this.g_fPressureStiffness = container.CreateParameter<float>("Pressure Stiff", 200.0f);
            this.g_fRestDensity = container.CreateParameter<float>("Rest Density", 1000f);
            this.mass = container.CreateParameter<float>("Mass", 0.0002f);
            this.visc = container.CreateParameter<float>("Viscosity", 0.1f);
            this.enabled = container.PresetEnabledToggle(true);
          
        }
        public void Dispose()
        {
        }
        public bool AllowInPlace
        {
            get { return true; }
        }
        public bool PreCollide
        {
            get { return true; }
        }
        /// <summary>
        /// Raises to an integer power through double-precision Math.Pow and narrows the result to
        /// float. Apply uses it for the smoothing length to the 6th and 9th power.
        /// </summary>
        float Pow(float p, int e)
        {
            return (float)Math.Pow(p, e);
        }

        public void Apply(FeralTic.DX11.RenderContext context, EvveTo.Particles.ParticleSystem particles)
        {
            if (!enabled.Value) return;

            // A scratch density buffer of one float per particle slot, sized by ParticleCount,
            // matching the dispatch size below. It is locked from the pool for this call and
            // returned at the end.
            var densitytBuffer = device.ResourcePool.LockStructuredBuffer<float>(particles.ParticleCount, FeralTic.DX11.Resources.eDxBufferMode.OnlyGpuRW);

            bool useLink = particles.GridHash != null && particles.GridHash is LinkedListNode;
            // The plain shader is the default. Only the two grid types below replace it.
            FeralTic.DX11.EffectInstance pass = this.shader;
            if (useLink)
            {
                pass = this.linkShader;
                LinkedListNode lnk = (LinkedListNode)particles.GridHash;
                lnk.ApplyGrid(pass);              
              
            }
            else
            {
                // This is checked only when the grid is not a linked list. A grid of any other
                // type leaves the plain shader with no grid bound.
                bool useHisto = particles.GridHash != null && particles.GridHash is HistoPyramidNode;
                if(useHisto)
                {           
                    HistoPyramidNode histo = (HistoPyramidNode)particles.GridHash;

                    if (histo.Average)
                    {
                        pass = this.histoPyramidAvgShader;
                        // Only the averaging variant receives the Inner Length parameter, as
                        // g_fInnerRest.
                        pass.SetByName("g_fInnerRest", this.g_fSmoothInnerlen.Value);
                    }
                    else
                    {
                        pass = this.histoPyramidShader;
                    }
                    // The chosen pyramid variant gets the grid's resources before the shared
                    // constants below are set.
                    histo.ApplyGrid(pass);
                }

            }
            pass.SetByName("ParticleCount", particles.EmittedCount);
            pass.SetByName("g_fSmoothlen", g_fSmoothlen.Value);

            pass.SetByName("g_fPressureStiffness", g_fPressureStiffness.Value);
            pass.SetByName("g_fRestDensity", g_fRestDensity.Value);
            // These are the standard poly6 density, spiky pressure-gradient and
            // viscosity-Laplacian kernel normalisations, scaled by mass. With the defaults
            // (h=0.012, mass=0.0002, viscosity=0.1), h^9 is about 5.16e-18 and h^6 about 2.99e-12.
            // That gives a density coefficient of about 6.07e13, a gradient coefficient of about
            // -9.59e8, and a viscosity coefficient of about 9.59e7. A smoothing length of 0 makes
            // the divisors zero, and float division then yields infinities rather than throwing.
            float g_fDensityCoef = mass.Value * 315 / (64.0f * XM_PI * Pow(g_fSmoothlen.Value, 9));
            float g_fGradPressureCoef = mass.Value * -45 / (XM_PI * Pow(g_fSmoothlen.Value, 6));

            float g_fLapViscosityCoef = mass.Value * visc.Value * 45 / (XM_PI * Pow(g_fSmoothlen.Value, 6));
            pass.SetByName("g_fDensityCoef", g_fDensityCoef);
            pass.SetByName("g_fGradPressureCoef", g_fGradPressureCoef);
            pass.SetByName("g_fLapViscosityCoef", g_fLapViscosityCoef);


            pass.SetBySemantic("POSITIONBUFFER", particles.PositionBuffer.ShaderView);
            pass.SetBySemantic("VELOCITYBUFFER", particles.VelocityBuffer.ShaderView);

            // Density must complete before Force, because the Force pass reads the densities the
            // Density pass wrote.
            pass.SelectTechnique("Density");
            pass.SetBySemantic("RWDENSITYBUFFER", densitytBuffer.Element.UnorderedView);
            pass.ApplyPass(context, 0);
            // Groups of 256 threads over ParticleCount (capacity), not EmittedCount. For example,
            // 1000 slots give (1000+255)/256 = 4 groups.
            context.Context.Dispatch((particles.ParticleCount + 255) / 256, 1, 1);
            // Clearing the bindings unbinds the density buffer as an unordered view. Direct3D 11
            // will not bind the same buffer as a shader view while it is still bound for writing.
            context.CleanUpCS();

            pass.SelectTechnique("Force");
            // The same scratch buffer that Density wrote is now read through its shader view.
            pass.SetBySemantic("DENSITYBUFFER", densitytBuffer.Element.ShaderView);
            pass.SetBySemantic("RWFORCEBUFFER", particles.ForceBuffer.UnorderedView);
            pass.ApplyPass(context, 0);
            context.Context.Dispatch((particles.ParticleCount + 255) / 256, 1, 1);
            context.CleanUpCS();
            // Unlocked only after both passes have been dispatched, so the pool does not hand the
            // buffer out while the Force pass still needs it.
            densitytBuffer.UnLock();
        }

        private Func<bool> jb;
        public Func<bool> UpdateProperties
        {
            get
            {
              return   this.jb;
            }
            set
            {
                this.jb = value;
            }
        }

        public void Initialize(FeralTic.DX11.RenderDevice device, EvveTo.IShaderManager shaderManager)
        {
        }

    }
}
