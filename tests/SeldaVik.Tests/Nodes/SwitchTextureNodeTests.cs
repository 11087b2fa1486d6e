using System.Linq;
using Autofac;
using SeldaVik.API.Graph;
using SeldaVik.Core.Application;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using SeldaVik.Tests.Core;
using Xunit;

namespace SeldaVik.Tests.Nodes
{
    public class SwitchTextureNodeTests
    {
        // The registry's texture switch, made by its system name, names its inputs from 1 as the
        // links of a project name them: two inputs are "Input 1" and "Input 2".
        [Fact]
        public void TextureSwitchNamesItsInputsFromOne()
        {
            using (var container = ProjectLoadTests.Compose())
            {
                var project = container.Resolve<Project>();
                Assert.True(container.Resolve<IGlobalNodeLister>().TryFindBySystemName("flt.root.dx11.switch", out var meta));
                var node = ((IInternalPatch)project.MainGraph.RootPatch).CreateNode(null, new NodeCreationArgs("Switch", 0, 0), new NodeInstanceCreationArguments(meta));
                Assert.Equal(new[] { "Input 1", "Input 2" }, node.Pins.Select(p => p.Name).Where(n => n.StartsWith("Input ")));
            }
        }
    }
}
