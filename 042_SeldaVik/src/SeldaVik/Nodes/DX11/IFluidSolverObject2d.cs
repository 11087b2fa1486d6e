/*
 * Exposes a 2D fluid solver and a call that advances it.
 */
using NorroLin.Lib;

namespace SeldaVik.Nodes.DX11
{
    public interface IFluidSolverObject2d
    {
        FluidSolver2d Solver { get; }
        void Solve();
    }
}
