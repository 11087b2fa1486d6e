/*
 * Exposes one volume of a connected 3D fluid solver as a shader resource, chosen by the Type
 * parameter, and drives that solver from its own Update. Without a solver connected, Resource is
 * null and Update does nothing.
 */
using System;

using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.Resources;
using SeldaVik.API;
using SeldaVik.API.DX11;

using FeralTic.DX11;

using SharpDX;
using SeldaVik.Core.DX11;



using SeldaVik.DX11;

namespace SeldaVik.Nodes.DX11
{
    [SceneGraphNode(Name = "Volume", Category = "Fluid3d", SubCategory = "Resource", SystemName = "flt.dx11.sg.res.texturefluid3d")]
    public class FluidSolver3dTexture : ISceneGraphNodeInstance, IResourceObject
    {
        /// <summary>
        /// Optional solver input. The node neither creates nor disposes it, which is why Dispose is
        /// empty.
        /// </summary>
        private GenericHandler<IFluidSolverObject3d> solver;

        private enum FluidTexture
        {
            Pressure,
            Speed,
            SpeedSize
        }
        private IParameter<FluidTexture> texturetype;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            container.BindInterface<IResourceObject>(this);

            solver = new GenericHandler<IFluidSolverObject3d>(container);

            this.texturetype = container.CreateParameter("Type", FluidTexture.Pressure);
        }

        public IDxShaderResource Resource
        {
            get 
            {
                if (solver.HasInterface)
                {
                    // Pressure and Speed map directly. SpeedSize and any other value fall to the
                    // default branch and return SpeedSize.
                    switch (texturetype.Value)
                    {
                        case FluidTexture.Pressure:
                            return this.solver.Interface.Solver.Pressure;
                        case FluidTexture.Speed:
                            return this.solver.Interface.Solver.Speed;
                        default:
                            return this.solver.Interface.Solver.SpeedSize;
                    }
                }


                return null;
            }
        }

        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            // Each Update calls Solve on the solver node, which applies another solver step if
            // that node's own conditions hold.
            if (solver.HasInterface)
            {
                this.solver.Interface.Solve();
            }
        }

        public void Dispose()
        {
        }
    }
}
