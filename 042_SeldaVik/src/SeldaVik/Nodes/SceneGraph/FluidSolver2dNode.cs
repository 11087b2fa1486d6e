/*
 * Scene graph node that drives a 2D GPU fluid solver from its parameters on each Update. It finds
 * an IFluid2dEmitter through a GenericHandler. Only when an emitter is connected and its Update
 * returns true does it hand the emitter's Emit to the solver, push the size, timing, dissipation
 * and buoyancy settings, and run the solver on the container's render context. The Reset button
 * only raises a flag, which the next solve passes to SetSize and then clears.
 */
using System;

using SharpDX;

using SeldaVik.Core.DX11;
using SeldaVik.API;
using SeldaVik.API.DX11;

using SeldaVik.Core.DX11.Resources;
using SeldaVik.Core.States;
using FeralTic.DX11.Resources;



using SeldaVik.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.Renderer;
using SeldaVik.Nodes.DX11;

using NorroLin.Lib;
using NorroLin.Lib.Layers;

namespace SeldaVik.Nodes.SceneGraph
{
    [SceneGraphNode(Name = "Fluid2d", Category = "Resources", SystemName = "flt.dx11.sg.res.fluid2d")]
    public class FluidSolver2dNode : ISceneGraphNodeInstance, IFluidSolverObject2d
    {
        ISceneGraphNodeContainer container;

        /// <summary>
        /// Solve reads Interface on every call, so the emitter in use can change from one frame to
        /// the next.
        /// </summary>
        GenericHandler<IFluid2dEmitter> emitter;


        bool enabled = true;

        INodeParameter<bool> reset;

        //buffer

        INodeParameter<int> resx;
        INodeParameter<int> resy;


        //emission
        INodeParameter<Vector2> position;
        INodeParameter<float> radius;
        INodeParameter<bool> emit;

        //solver    
        INodeParameter<int> iters;

        INodeParameter<float> ts;
        INodeParameter<float> sigma;
        INodeParameter<float> kappa;


        INodeParameter<float> td;
        INodeParameter<float> dd;
        INodeParameter<float> vd;

        INodeParameter<float> tamb;

        INodeParameter<bool> buoy;

        /// <summary>
        /// Set by the Reset push button and consumed by the next Solve that reaches SetSize. A
        /// press made while no emitter is connected therefore waits until one is.
        /// </summary>
        private bool doreset = false;

        /// <summary>
        /// Fixed values passed to the solver as InverseBeta and GradientScale; no parameter changes
        /// them.
        /// </summary>
        private float invbeta = 0.25f;
        private float grad = 1.0f;

     
        //essential
        FluidSolver2d solver;




        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.container.BindInterface<IFluidSolverObject2d>(this);


            // Created before any parameter, using the container's device and the shared shader
            // manager, and released in Dispose.
            solver=new FluidSolver2d(container.RenderDevice,ShaderManager.Instance);

            emitter = new GenericHandler<IFluid2dEmitter>(container);
            
            
            
            reset = this.container.CreateParameter<bool>("Reset", false).SetBoolBehaviour(eBoolType.PushButton);
            reset.ValueChanged += new EventHandler((object sender, EventArgs args) => doreset = true);

            resx = this.container.CreateParameter<int>("Res X", 256);
            resy = this.container.CreateParameter<int>("Res Y", 256);

            position = this.container.CreateParameter<Vector2>("Position", Vector2.Zero);
            radius = this.container.CreateParameter<float>("Radius", 0.2f);

            emit = this.container.CreateParameter<bool>("Emit", true);

            iters = this.container.CreateParameter<int>("Iterations", 20);

            ts = this.container.CreateParameter<float>("Time Step", 0.01f);
            sigma = this.container.CreateParameter<float>("Sigma", 1.0f);
            kappa = this.container.CreateParameter<float>("Kappa", 0.05f);
            buoy = this.container.CreateParameter<bool>("Buoyancy", true);

            td = this.container.CreateParameter<float>("Temp Diss", 0.99f);
            dd = this.container.CreateParameter<float>("Dens Diss", 0.999f);
            vd = this.container.CreateParameter<float>("Vel Diss", 0.99f);

            tamb = this.container.CreateParameter<float>("Tamb", 0.0f);

        }

        public void Dispose()
        {
            if (solver != null)
                solver.Dispose();
        }

        public FluidSolver2d Solver
        {
            get { return solver; }
        }

        public void Solve()
        {
            if (enabled)
            {
               
               // The emitter is updated with a null parent and null settings; CircleEmitter
               // ignores both and returns true.
               bool upd= emitter.Interface == null ? false : emitter.Interface.Update(null, null);
               
               if (!upd)
                    return;
                
                // Assigned on every solve so that a swapped emitter is used from the next frame
                // on.
                solver.EmitDelegate = emitter.Interface.Emit;

                // Res X and Res Y (256 by 256 by default) set the grid size. doreset is passed
                // here so that a Reset press reaches the solver exactly once.
                solver.SetSize(resx.Value, resy.Value,doreset);
                doreset = false;

                solver.TimeStep = ts.Value;
                solver.Sigma= sigma.Value;
                solver.Kappa = kappa.Value;
                solver.AmbientTemperature= tamb.Value;

                solver.InverseBeta = invbeta;

                solver.Iterations = iters.Value;

                solver.TemperatureDissipation = td.Value;
                solver.VelocityDissipation = vd.Value;
                solver.DensityDissipation = dd.Value;
                solver.GradientScale = grad;

                // Always true; no parameter controls velocity impulses.
                solver.ImpulseVelocity = true;

                solver.Buyoancy = buoy.Value;


                // Runs after every setting has been pushed, so this frame uses the values just
                // read from the parameters.
                solver.Apply(container.RenderContext);

            }
        }

        public void Update(IRenderObject parent, SeldaVik.DX11.SceneGraph.SceneGraphSettings settings)
        {
            this.Solve();
        }
    }

  
}
