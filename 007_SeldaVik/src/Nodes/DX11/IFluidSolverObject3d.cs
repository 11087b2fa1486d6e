/*
 * Exposes a 3D fluid solver and a parameterless Solve call.
 */
using NorroLin.Lib;

namespace SeldaVik.Nodes.DX11
{
    public interface IFluidSolverObject3d
    {
        FluidSolver3d Solver { get; }

        void Solve();
    }
}
