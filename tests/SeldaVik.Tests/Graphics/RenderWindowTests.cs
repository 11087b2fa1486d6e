using System.Windows.Forms;
using Autofac;
using SeldaVik.API.Graph;
using SeldaVik.Core.Application;
using SeldaVik.Core.Graphics.Presentation;
using SeldaVik.Core.Input;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Graph.Model;
using SeldaVik.Graphics.Direct2D;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Desktop;
using SeldaVik.Nodes.RootPatch;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using SeldaVik.Tests.Core;
using Xunit;

namespace SeldaVik.Tests.Graphics
{
    public class RenderWindowTests
    {
        // The window node made by its system name, found as the starter finds it, presented
        // by the presenter the player calls at the end of each frame.
        [Fact]
        public void WindowNodeOpensTheStartersWindowAndIsPresentedEachFrame()
        {
            // The device is created outside the container. It is disposed only after the container
            // is gone.
            var device = Direct3D11DeviceReadbackTests.CreateDevice();
            using (var container = ProjectLoadTests.Compose(b =>
            {
                b.RegisterInstance(device);
                // The Direct2D context is built on the DXGI interface of the same device. The
                // queried DXGI object is disposed once the constructor returns.
                b.Register(c => { using (var dxgi = new SharpDX.Direct3D11.Device1(device.NativeDevicePointer).QueryInterface<SharpDX.DXGI.Device>()) return new Direct2DRenderContext(dxgi); }).SingleInstance();
                b.RegisterType<RenderWindowFactory>().As<IRenderWindowFactory>().SingleInstance();
                b.RegisterType<OutputWindowCollector>().SingleInstance();
                b.RegisterType<PresentationService>().SingleInstance();
                b.RegisterType<ProjectPatchEventListener>().SingleInstance();
                b.RegisterType<ApplicationPresenter>().SingleInstance();
            }))
            {
                var project = container.Resolve<Project>();
                var presenter = container.Resolve<ApplicationPresenter>();
                // The node is looked up by its system name. If nothing is registered under it, the
                // test stops here.
                Assert.True(container.Resolve<IGlobalNodeLister>().TryFindBySystemName("flt.root.dx11.window", out var meta));
                ((IInternalPatch)project.MainGraph.RootPatch).CreateNode(null, new NodeCreationArgs("Window", 0, 0), new NodeInstanceCreationArguments(meta));

                var window = project.MainGraph.RootPatch.FindFirstOfType<IFlareControlState>();
                // The node's control handle must belong to a Windows Forms Form.
                var form = Assert.IsAssignableFrom<Form>(Control.FromHandle(window.AttachedControl.ControlHandle));
                Assert.Equal("SeldaVik", form.Text);
                // The window must also be listed by the collector when it attaches.
                Assert.Contains(window.AttachedControl, container.Resolve<OutputWindowCollector>().AllControls);

                var presented = 0;
                ((RenderWindowNode)window).Presented += (s, e) => presented++;
                // Each frame evaluates the graph, then presents. Presented must fire once per
                // frame, 3 times in all.
                for (var frame = 0; frame < 3; frame++)
                {
                    project.MainGraph.Evaluate();
                    presenter.Present();
                }
                Assert.Equal(3, presented);
                // The form is disposed by hand before the container and the device.
                form.Dispose();
            }
            device.Dispose();
        }
    }
}
