/*
 * A 2D fluid solver node that owns a solver library object and steps it with settings taken from
 * its node parameters. Solve only runs when an emitter is connected and that emitter's Update
 * returns true. It then routes the solver's emission to the emitter's Emit, resizes or resets the
 * grid, copies every parameter and applies one step on the container's render context. The Reset
 * bang only sets a flag, which the next Solve consumes, so a reset always happens at a step
 * boundary. Texture nodes reach the solver object through the Solver property.
 */
using SeldaVik.API.DX11;
using SeldaVik.API;
using SeldaVik.Nodes.DX11;
using SeldaVik.Nodes.SceneGraph;
using SeldaVik.Core.DX11;
using SeldaVik.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.Interfaces;
using SharpDX;

namespace SeldaVik.Nodes.SceneGraph
{
    [SceneGraphNode(Name = "Fluid2d", Category = "Resources", SystemName="flt.dx11.sg.res.fluid2d")]
    public class FluidSolver2dNode : ISceneGraphNodeInstance, IFluidSolverObject2d
    {
        ISceneGraphNodeContainer container;
        GenericHandler<IFluid2dEmitter> emitter;

        INodeParameter<bool> reset;
        INodeParameter<int> resx, resy;
        INodeParameter<Vector2> position;
        INodeParameter<float> radius;
        INodeParameter<bool> emit;

        INodeParameter<int> iters;
        INodeParameter<float> ts;
        INodeParameter<float> sigma;
        INodeParameter<float> kappa;

        INodeParameter<float> td, dd, vd;
        INodeParameter<float> tamb;
        INodeParameter<bool> buoy;

        /// <summary>
        /// Fixed values handed to the solver on every step rather than exposed as parameters.
        /// </summary>
        float invbeta = 0.25f;
        float grad = 1;

        bool enabled = true;
        bool doreset = false;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.container.BindInterface<IFluidSolverObject2d>(this);

            solver = new NorroLin.Lib.FluidSolver2d(container.RenderDevice, EffectManager.Instance);
            emitter = new GenericHandler<IFluid2dEmitter>(container);
            reset = container.CreateParameter("Reset", false).SetBoolBehaviour(Runtime.BoolBehaviour.Bang);
            // Only the flag is set here. The reset itself waits for the next Solve, which passes
            // the flag to SetSize.
            reset.ValueChanged += (sender, args) =>
            {
                doreset = true;
            };

            this.resx = container.CreateParameter("Res X", 256);
            this.resy = container.CreateParameter("Res Y", 256);

            this.position = container.CreateParameter("Position", Vector2.Zero);
            this.radius = container.CreateParameter("Radius", 0.2f);
            this.emit = container.CreateParameter("Emit", true);
            this.iters = container.CreateParameter("Iterations", 20);
            this.ts = container.CreateParameter("Time Step", 0.01f);
            this.sigma = container.CreateParameter("Sigma", 1.0f);
            this.kappa = container.CreateParameter("Kappa", 0.05f);
            this.buoy = container.CreateParameter("Buoyancy", true);
            // Dissipations ...
            this.td = container.CreateParameter("Temp Diss", 0.99f);
            this.dd = container.CreateParameter("Dens Diss", 0.999f);
            this.vd = container.CreateParameter("Vel Diss", 0.99f);
            this.tamb = container.CreateParameter("Tamb", 0f);
        }

        public void Dispose()
        {
            if(this.solver != null)
            {
                this.solver.Dispose();
            }
        }

        NorroLin.Lib.FluidSolver2d solver;
        public NorroLin.Lib.FluidSolver2d Solver
        {
            get { return this.solver; }
        }

        public void Solve()
        {
            if (enabled)
            {
                // The evaluation order matters: Update is only called once an emitter exists. The
                // circle emitter ignores the null arguments and returns true.
                if (emitter.Interface == null || !this.emitter.Interface.Update(null, null))
                    return;

                // Reassigned on each step so the solver always calls whichever emitter is
                // connected now.
                this.solver.EmitDelegate = emitter.Interface.Emit;

                // Called on every step with the current resolution, 256 by 256 by default. The
                // flag is cleared right afterwards, so one bang causes only one reset.
                this.solver.SetSize(resx.Value, resy.Value, doreset);
                doreset = false;

                this.solver.TimeStep = this.ts.Value;

                this.solver.Sigma = this.sigma.Value;
                this.solver.Kappa = this.kappa.Value;

                this.solver.AmbientTemperature = this.tamb.Value;
                this.solver.InverseBeta = invbeta;
                this.solver.Iterations = iters.Value;
                this.solver.TemperatureDissipation = this.td.Value;
                this.solver.VelocityDissipation = this.vd.Value;
                this.solver.DensityDissipation = this.dd.Value;
                this.solver.GradientScale = grad;
                this.solver.ImpulseVelocity = true;
                this.solver.Buyoancy = buoy.Value;

                // All settings are assigned above, so this step uses the current parameter values.
                this.solver.Apply(this.container.RenderContext);
            }
        }

        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            // This Update and the texture nodes' Update both lead here, so each call steps the
            // simulation once more.
            Solve();
        }
    }
}
