/*
 * Wraps a NorroLin.Lib.FluidSolver3d as a scene-graph node and serves it through
 * IFluidSolverObject3d. The solver asks for impulses through OnImpulseRequest, and this node
 * forwards each request to the connected IFluid3dEmitter. The emitter's Emit then runs on the
 * solver's read and write volumes. Solve applies a step only when Enabled is on and an emitter is
 * connected.
 */
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.Resources;

using SeldaVik.API;
using SeldaVik.API.DX11;

using FeralTic.DX11;
using FeralTic.DX11.Resources;

using SeldaVik.Core.DX11;
using SharpDX;

namespace SeldaVik.Nodes.SceneGraph
{
    [SceneGraphNode(Name = "Fluid3d", Category = "Resources", SystemName = "flt.dx11.sg.res.fluid3d")]
    public class FluidSolver3dNode : ISceneGraphNodeInstance, SeldaVik.Nodes.DX11.IFluidSolverObject3d
    {
        private ISceneGraphNodeContainer container;

        private IParameter<bool> enabled;
        private GenericHandler<DX11.IFluid3dEmitter> emitter;

        private NorroLin.Lib.FluidSolver3d solver;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.container.BindInterface<SeldaVik.Nodes.DX11.IFluidSolverObject3d>(this);
            this.emitter = new GenericHandler<DX11.IFluid3dEmitter>(this.container);
            this.solver = new NorroLin.Lib.FluidSolver3d(container.RenderDevice, SeldaVik.DX11.ShaderManager.Instance);
            this.solver.OnImpulseRequest += solver_OnImpulseRequest;

            this.enabled = this.container.CreateParameter("Enabled", true);

            // Exposes the solver's volume and solve settings as editable properties through the
            // container.
            this.container.RegisterProperties<NorroLin.Lib.FluidSolver3d.Fluid3dVolumeProperties>(solver.VolumeProperties);
            this.container.RegisterProperties<NorroLin.Lib.FluidSolver3d.Fluid3dSolveProperties>(solver.SolverProperties);
        }


        /// <summary>
        /// Reads emitter.Interface without checking it; Solve calls Apply only while an emitter is
        /// connected. The write texture is cast to IDxUnorderedResource, which throws if it is not
        /// one, and the dispatcher argument is not used.
        /// </summary>
        void solver_OnImpulseRequest(RenderContext context, IDxTexture3D readtexture, IDxTexture3D writetexture, FeralTic.DX11.Resources.DX11NullDispatcher dispatcher)
        {
            this.emitter.Interface.Emit(context, readtexture, (IDxUnorderedResource)writetexture);
        }

        public NorroLin.Lib.FluidSolver3d Solver
        {
            get { return this.solver; }
        }


        /// <summary>
        /// Disposes the solver this node created. The emitter is not owned and is left alone.
        /// </summary>
        public void Dispose()
        {
            if (this.solver != null)
            {
                this.solver.Dispose();
            }
        }

        public void Solve()
        {
            // There is no per-frame guard, so each call runs another step, whether it comes from
            // Update here or from a texture node's Update.
            if (this.enabled.Value && this.emitter.HasInterface)
            {
                this.solver.Apply(this.container.RenderContext);
            }
        }

        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            this.Solve();
        }
    }
}
