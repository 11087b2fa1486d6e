/*
 * Copies the grid snap size onto a runtime control layout and registers each listed node, found
 * recursively under the main graph's root patch, with a rectangle built from its stored X, Y and
 * size.
 */
using SeldaVik.Core.DTO.ControlLayout;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Core.Engine
{
    public static class ControlLayoutLoader
    {
        public static void LoadLayout(this SeldaVik.Runtime.ControlLayout.ControlLayout controlLayout, SeldaVik.Runtime.Graph.MainGraph mainGraph, ControlLayoutDTO dto)
        {
            controlLayout.GridSettings.GridSnap = dto.GridSnapSize;
            foreach(var nodeDTO in dto.Nodes)
            {
                var node = mainGraph.RootPatch.FindNodeRecursive(nodeDTO.Id);
                // Entries whose ids are not in the graph are skipped silently.
                if(node != null)
                {
                    controlLayout.RegisterNode(node, new SharpDX.Rectangle(nodeDTO.X, nodeDTO.Y, nodeDTO.SizeX, nodeDTO.SizeY));
                }
            }
        }
    }
}
