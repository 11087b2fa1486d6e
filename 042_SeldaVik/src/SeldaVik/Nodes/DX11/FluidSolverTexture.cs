/*
 * Exposes one texture of a connected 2D fluid solver as a shader resource, selected by the Type
 * parameter, and calls the solver's Solve on each Update. Resource returns null while no solver is
 * connected.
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
    [SceneGraphNode(Name = "Texture", Category = "Fluid2d", SubCategory = "Resource", SystemName = "flt.dx11.sg.res.texturefluid2d")]
    public class FluidSolverTexture : ISceneGraphNodeInstance, IResourceObject
    {
        /// <summary>
        /// Optional solver input. It is not owned here, so Dispose releases nothing.
        /// </summary>
        private GenericHandler<IFluidSolverObject2d> solver;

        private enum FluidTexture
        {
            Velocity,
            Density,
            Pressure,
            Temperature
        }
        private IParameter<FluidTexture> texturetype;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            container.BindInterface<IResourceObject>(this);

            solver = new GenericHandler<IFluidSolverObject2d>(container);

            // Velocity is the default selection, matching the fallback branch of Resource.
            this.texturetype = container.CreateParameter("Type", FluidTexture.Velocity);
        }

        public IDxShaderResource Resource
        {
            get 
            {
                if (solver.HasInterface)
                {
                    // Density, Pressure and Temperature each pick their own field. Velocity and
                    // any unlisted value return velocity1.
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
                return null;
            }
        }

        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            // This node has no per-frame guard, so Solve runs on every Update call.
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
