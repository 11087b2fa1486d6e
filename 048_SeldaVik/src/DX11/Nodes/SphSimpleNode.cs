/*
 * Computes smoothed-particle hydrodynamics forces on the GPU in two compute passes per Apply. A
 * Density pass writes one float per particle into a pooled structured buffer, and a Force pass
 * reads those densities and writes the Force attribute. The effect is chosen by the grid hash
 * type, with a plain effect used when there is neither a linked-list nor a histogram-pyramid grid.
 * The kernel constants are derived on the CPU from mass, viscosity and smoothing length on every
 * call.
 */
using System;
using System.ComponentModel;


using FeralTic.DX11;
using FeralTic.DX11.Geometry;

using FeralTic.DX11.Resources;

using SeldaVik.API.DX11;

using SeldaVik.Nodes.DX11.SceneGraph.Misc;

using EvveTo;
using EvveTo.Particles;

using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.Mathematics.Interop;
using SeldaVik.API;


namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNode(Name = "SphSimple", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.fx.sphsimple")]
    public class SphSimpleNode: ISceneGraphNodeInstance, IParticleBehaviourObject
    {
        private RenderDevice device;
        private ISceneGraphNodeContainer container;

        private INodeParameter<bool> enabled;

        //Fluidparams
        public INodeParameter<float> g_fSmoothlen;
        public INodeParameter<float> g_fSmoothInnerlen;
        public INodeParameter<float> g_fPressureStiffness;
        public INodeParameter<float> g_fRestDensity;
        public INodeParameter<float> mass;
        public INodeParameter<float> visc;
        /// <summary>
        /// Float approximation of pi, used in the kernel constants computed in Apply.
        /// </summary>
        private float XM_PI = 3.1415927f;

        private EffectInstance shader;
        private EffectInstance linkShader;
        private EffectInstance histoPyramidShader;
        private EffectInstance histoPyramidAvgShader;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.container.BindInterface<IParticleBehaviourObject>(this);
            device = container.RenderDevice;

            shader = EffectManager.Instance.GetInstance(container.RenderDevice, "particles.compute.behaviours.SphSimple");
            linkShader = EffectManager.Instance.GetInstance(container.RenderDevice, "particles.compute.behaviours.SphLinkedList");
            histoPyramidShader = EffectManager.Instance.GetInstance(container.RenderDevice, "particles.compute.behaviours.SphHistoPyramid");
            histoPyramidAvgShader = EffectManager.Instance.GetInstance(container.RenderDevice, "particles.compute.behaviours.SphHistoPyramidAvg");

            // The defaults pair a 0.012 smoothing length with a 0.006 inner length. The inner
            // length reaches a shader only through the averaging histogram-pyramid effect.
            g_fSmoothlen = container.CreateParameter("Smooth Length", 0.012f);
            g_fSmoothInnerlen = container.CreateParameter("Inner Length", 0.006f);
            g_fPressureStiffness = container.CreateParameter("Pressure Stiff", 200f);
            g_fRestDensity = container.CreateParameter("Rest Density", 1000f);
            mass = container.CreateParameter("Mass", 0.0002f);
            visc = container.CreateParameter("Viscosity", 0.1f);


            enabled = this.container.PresetEnabledToggle(true);
        }

        public void Dispose()
        {
        }

        public BehaviourMode Mode
        {
            get
            {
                return BehaviourMode.ForceAccumulator;
            }
        }

        private float Pow(float p, int e)
        {
            return (float)Math.Pow(p , e);
        }

        public void Apply(FeralTic.DX11.RenderContext context, ParticleBehaviourContext  particles)
        {
            if (!enabled.Value)
                return;


            // Particles with a selector are skipped before the density buffer is locked, so this
            // return leaves no pooled buffer locked.
            if (particles.HasSelector)
                return;

            // Sized to MaxElementCount, so there is a density slot for every possible particle.
            // The buffer goes back to the pool through UnLock at the end of Apply.
            var densityBuffer = device.ResourcePool.LockStructuredBuffer<float>(particles.MaxElementCount, FeralTic.DX11.Resources.eDxBufferMode.Default);

            //apply neighbobord aware stuff
            bool useLinkedList = particles.GridHash != null && (particles.GridHash is LinkedListNode);
            bool useHistoPyramid = particles.GridHash != null && (particles.GridHash is HistoPyramidNode);

            var shdr = shader;

             if (useLinkedList)
             {
                shdr = linkShader;
                (particles.GridHash as LinkedListNode).ApplyGrid(shdr);
            }
            else if (useHistoPyramid)
            {
                var grid = particles.GridHash as HistoPyramidNode;

                // Average selects a separate effect, and it is the only effect given g_fInnerRest.
                if (grid.Average)
                {
                    shdr = histoPyramidAvgShader;
                    shdr.SetByName("g_fInnerRest", g_fSmoothInnerlen.Value);
                }
                else { shdr = histoPyramidShader; }

                grid.ApplyGrid(shdr);
            }

            particles.ApplyCountBuffer(shdr);

            shdr.SetByName("g_fSmoothlen", g_fSmoothlen.Value);
            shdr.SetByName("g_fPressureStiffness", g_fPressureStiffness.Value);
            shdr.SetByName("g_fRestDensity", g_fRestDensity.Value);

            // These are the poly6, spiky-gradient and viscosity-Laplacian kernel constants, each
            // premultiplied by mass. With the defaults h = 0.012 and mass = 0.0002, h^9 ≈ 5.16e-18
            // gives fDensityCoef ≈ 6.07e13. h^6 ≈ 2.99e-12 gives fGradPressureCoef ≈ -9.59e8, and
            // with viscosity 0.1, fLapViscosityCoef ≈ 9.59e7. A smoothing length of 0 makes every
            // divisor 0, which produces infinities in float arithmetic.
            float fDensityCoef = mass.Value * 315.0f / (64.0f * XM_PI * Pow(g_fSmoothlen.Value, 9)); 
            float fGradPressureCoef = mass.Value * -45.0f / (XM_PI * Pow(g_fSmoothlen.Value, 6)); 
            float fLapViscosityCoef = mass.Value * visc.Value * 45.0f / (XM_PI * Pow(g_fSmoothlen.Value, 6));

            shdr.SetByName("g_fDensityCoef", fDensityCoef); 
            shdr.SetByName("g_fGradPressureCoef", fGradPressureCoef); 
            shdr.SetByName("g_fLapViscosityCoef", fLapViscosityCoef); 

            particles.BindForRead(shdr, ParticleAttribute.Velocity);
           
            shdr.SelectTechnique("Density");

            shdr.SetBySemantic("RWDENSITYBUFFER", densityBuffer.Element.UnorderedView);

            // The density buffer is bound here as an unordered view and later as a shader view in
            // the Force pass. CleanUpCS between the passes unbinds the first view, because
            // Direct3D 11 does not allow one resource to be bound for writing and reading at the
            // same time.
            shdr.ApplyPass(context, 0);
            particles.DispatchAll(context, 256);
            context.CleanUpCS();

            shdr.SelectTechnique("Force");
            // The count buffer is applied again after the cleanup, so the Force technique receives
            // it too.
            particles.ApplyCountBuffer(shdr);
            shdr.SetBySemantic("DENSITYBUFFER", densityBuffer.Element.ShaderView);
            particles.BindForWrite(shdr, ParticleAttribute.Force);

            shdr.ApplyPass(context, 0);
            particles.DispatchAll(context,256);
            context.CleanUpCS();

            // Returns the buffer to the pool, after both dispatches have been issued.
            densityBuffer.UnLock();
        }

        #region IFxComponent Members
        public System.Func<bool> UpdateProperties { get; set; }
        public void Initialize(RenderDevice device, IEffectManager shaderManager) { }
        #endregion
    }
}
