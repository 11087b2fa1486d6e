/*
 * Declares a factory whose single method produces an ISceneExplorer.
 */
namespace SeldaVik.Core.DX11.Interfaces
{
    public interface ISceneExplorerFactory
    {
        ISceneExplorer Create();
    }
}
