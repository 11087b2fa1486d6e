/*
 * Contract for objects that hold a 2D fluid solver and can step it.
 */
using FeralTic.DX11;

namespace SeldaVik.Nodes.DX11
{
    public interface IFluidSolverObject2d
    {
        NorroLin.Lib.FluidSolver2d Solver { get; }
        void Solve();
    }
}
