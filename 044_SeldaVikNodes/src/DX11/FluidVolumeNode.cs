/*
 * Two nodes that each publish one field of a connected 3D fluid solver. VolumeField binds itself
 * as an ISdfResource and returns the field through DistanceVolume, while Volume binds itself as an
 * IResourceObject and returns it through Resource. Both pick Pressure, Speed or SpeedSize with the
 * "Type" parameter, starting at Pressure, and return null when no solver is connected. Updating
 * either node runs the solver's Solve, so the field handed out reflects the latest step once its
 * consumer has updated the node.
 */
using System;
using SeldaVik.API.DX11;
using SeldaVik.API;
using SeldaVik.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.Interfaces;
using SeldaVik.Core.DX11;
using FeralTic.DX11;
using SharpDX;

namespace SeldaVik.Nodes.DX11
{
    [SceneGraphNode(Name = "VolumeField", Category = "Fluid3d", SubCategory = "Resource", SystemName = "flt.dx11.sg.res.texturefluid3dsdf")]
    public class FluidSolver3dSdfTexture : ISceneGraphNodeInstance, ISdfResource
    {
        enum FluidTexture
        {
            Pressure,
            Speed,
            SpeedSize
        }

        GenericHandler<IFluidSolverObject3d> solver;
        INodeParameter<FluidTexture> texturetype;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            // Only ISdfResource is bound, so this node is offered to the container through that
            // interface alone.
            container.BindInterface<ISdfResource>(this);
            this.solver = new GenericHandler<IFluidSolverObject3d>(container);
            this.texturetype = container.CreateParameter("Type", FluidTexture.Pressure);
        }

        public IDxTexture3D DistanceVolume
        {
            get
            {
                if (this.solver.HasInterface)
                {
                    switch (texturetype.Value)
                    {
                        case FluidTexture.Pressure:
                            return this.solver.Interface.Solver.Pressure;
                        case FluidTexture.Speed:
                            return this.solver.Interface.Solver.Speed;
                        // SpeedSize is the default branch, so it also covers any value outside the
                        // three listed.
                        default:
                            return this.solver.Interface.Solver.SpeedSize;
                    }
                }
                // Null when the handler has no solver interface attached.
                return null;
            }
        }

        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            if (this.solver.HasInterface)
            {
                // Each update steps the solver once, so if several resource nodes share one
                // solver, each of their updates calls Solve.
                this.solver.Interface.Solve();
            }
        }

        public void Dispose()
        {

        }
    }

    [SceneGraphNode(Name = "Volume", Category = "Fluid3d", SubCategory = "Resource", SystemName = "flt.dx11.sg.res.texturefluid3d")]
    public class FluidSolver3dTexture : ISceneGraphNodeInstance, IResourceObject
    {
        enum FluidTexture
        {
            Pressure,
            Speed,
            SpeedSize
        }

        GenericHandler<IFluidSolverObject3d> solver;
        INodeParameter<FluidTexture> texturetype;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            // Uses the same field selection as the node above, but is bound as IResourceObject so
            // it can feed nodes that take generic shader resources, such as a material that reads
            // a 3D texture.
            container.BindInterface<IResourceObject>(this);
            this.solver = new GenericHandler<IFluidSolverObject3d>(container);
            this.texturetype = container.CreateParameter("Type", FluidTexture.Pressure);
        }

        public IDxShaderResource Resource
        {
            get
            {
                if (this.solver.HasInterface)
                {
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
            if (this.solver.HasInterface)
            {
                // Solving on update means that reading Resource after this call returns fields
                // from a fresh step.
                this.solver.Interface.Solve();
            }
        }

        public void Dispose()
        {

        }
    }
}
