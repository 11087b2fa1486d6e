/*
 * A 3D fluid solver node that owns a solver library object and exposes that object's volume and
 * solver settings as node properties. Impulses are delegated: the solver's OnImpulseRequest event
 * is forwarded to the connected 3D emitter along with the read and write volumes. Solve resets the
 * volumes while the Reset parameter is true, then steps only when Enabled is set and an emitter is
 * connected.
 */
using SeldaVik.API.DX11;
using SeldaVik.Nodes.DX11;
using SeldaVik.DX11;
using SeldaVik.API;
using SeldaVik.Nodes.SceneGraph;
using SeldaVik.DX11.SceneGraph;
using FEral = FeralTic;
using FeralTic;
using EvveTo;
using SharpDX;
using SeldaVik.DX11.Interfaces;
using SeldaVik.Core.DX11;
using FeralTic.DX11;
using SharpDX.DXGI;
using FeralTic.DX11.Resources;

namespace SeldaVik.Nodes.SceneGraph
{
    [SceneGraphNode(Name = "Fluid3d", Category = "Resources", SystemName="flt.dx11.sg.res.fluid3d")]
    public class FluidSolver3dNode : ISceneGraphNodeInstance, IFluidSolverObject3d
    {
        ISceneGraphNodeContainer container;

        INodeParameter<bool> reset;
        INodeParameter<bool> enabled;
        GenericHandler<IFluid3dEmitter> emitter;
        NorroLin.Lib.FluidSolver3d solver;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.container.BindInterface<IFluidSolverObject3d>(this);

            this.emitter = new GenericHandler<IFluid3dEmitter>(this.container);

            this.solver = new NorroLin.Lib.FluidSolver3d(container.RenderDevice, EffectManager.Instance);
            // Subscribed once here, before any Solve, so every impulse request the solver raises
            // reaches the forwarding handler.
            solver.OnImpulseRequest += solver_OnImpulseRequest;

            this.enabled = container.CreateParameter("Enabled", true);
            this.reset = container.CreateParameter("Reset", false).SetBoolBehaviour(Runtime.BoolBehaviour.Bang);

            this.container.RegisterProperties(solver.VolumeProperties);
            this.container.RegisterProperties(solver.SolverProperties);
        }

        void solver_OnImpulseRequest(RenderContext context, IDxTexture3D readtexture, IDxTexture3D writetexture, DX11NullDispatcher dispatcher)
        {
            // There is no emitter check here, because Solve only calls Apply when an emitter is
            // connected. The write volume must also be an IDxUnorderedResource, or the cast
            // throws.
            this.emitter.Interface.Emit(context, readtexture, (IDxUnorderedResource)writetexture);
        }


        public NorroLin.Lib.FluidSolver3d Solver
        {
            get { return solver; }
        }

        public void Dispose()
        {
            if(this.solver != null)
            {
                this.solver.Dispose();
            }
        }

        public void Solve()
        {
            // Reset runs before Apply, so a step taken in the same call starts from the reset
            // state.
            if (reset.Value)
            {
                this.solver.Reset(this.container.RenderContext);
            }

            // Both conditions are required: without an emitter the solver is not stepped at all.
            if (enabled.Value && this.emitter.HasInterface)
            {
                this.solver.Apply(this.container.RenderContext);
            }
        }
    }
}
