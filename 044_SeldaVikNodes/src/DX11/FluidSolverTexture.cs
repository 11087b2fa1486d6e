/*
 * Exposes one texture of a connected 2D fluid solver as a shader resource, and the "Type"
 * parameter picks which one. Updating the node runs the solver's Solve, so a consumer that updates
 * this resource before reading it gets the fields from a fresh step. With no solver connected,
 * Update does nothing and Resource returns null.
 */
using System;
using SeldaVik.API.DX11;
using SeldaVik.API;
using SeldaVik.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.Interfaces;
using SeldaVik.Core.DX11;
using FeralTic.DX11;

namespace SeldaVik.Nodes.DX11
{
    [SceneGraphNode(Name = "Texture", Category = "Fluid2d", SubCategory="Resource", SystemName = "flt.dx11.sg.res.texturefluid2d")]
    public class FluidSolverTexture : ISceneGraphNodeInstance,  IResourceObject
    {
        /// <summary>
        /// Velocity is the default for the "Type" parameter.
        /// </summary>
        enum FluidTexture
        {
            Velocity,
            Density,
            Pressure,
            Temperature
        }

        GenericHandler<IFluidSolverObject2d> solver;
        INodeParameter<FluidTexture> texturetype;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            container.BindInterface<IResourceObject>(this);
            this.solver = new GenericHandler<IFluidSolverObject2d>(container);
            this.texturetype = container.CreateParameter("Type", FluidTexture.Velocity);
        }

        public IDxShaderResource Resource
        {
            get
            {
                if (this.solver.HasInterface)
                {
                    // Velocity has no case of its own and lands in the default branch, so any
                    // value not listed below yields the velocity texture.
                    switch (texturetype.Value)
                    {
                        case FluidTexture.Density:
                            return this.solver.Interface.Solver.density1;
                        case FluidTexture.Pressure:
                            return this.solver.Interface.Solver.pressure1;
                        case FluidTexture.Temperature:
                            return this.solver.Interface.Solver.temperature1;
                        default:
                            return this.solver.Interface.Solver.velocity1;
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
                // Every update of this node advances the shared solver by one step.
                this.solver.Interface.Solve();
            }
        }

        public void Dispose()
        {

        }
    }
}
