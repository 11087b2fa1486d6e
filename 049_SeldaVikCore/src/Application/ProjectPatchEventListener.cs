/*
 * Binds to the project's root patch at construction; a later CreatePatch does not rebind it.
 */
using SeldaVik.Runtime.Graph.Listeners;

namespace SeldaVik.Core.Application
{
    public class ProjectPatchEventListener : PatchEventListener
    {
        public ProjectPatchEventListener(Project project) : base(project.MainGraph.RootPatch)
        { 

        }
    }
}
