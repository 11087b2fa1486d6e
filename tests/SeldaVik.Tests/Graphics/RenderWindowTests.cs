/*
 * Composes a project container with the window, presentation and Direct2D services registered,
 * then creates a window node by its system name. It checks the node's form, its listing among the
 * output windows, and that it raises Presented once per evaluated and presented frame. A second
 * test draws a texture into a directly created render window before and after Resize. It then
 * compares the tracker's live shader count across the resize.
 */
using System.Windows.Forms;
using Autofac;
using SeldaVik.API.Graph;
using SeldaVik.Core;
using SeldaVik.Core.Application;
using SeldaVik.Core.Graphics;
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
            var device = Direct3D11DeviceReadbackTests.CreateDevice();
            // SingleInstance makes each later Resolve return one shared instance, so the collector
            // and presenter resolved below are the same objects the container hands out elsewhere.
            using (var container = ProjectLoadTests.Compose(b =>
            {
                b.RegisterInstance(device);
                // The using disposes the queried DXGI interface once the Direct2D context has been
                // built from it.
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
                // Assert.True stops the test here if the system name is not listed, before meta is
                // used to create the node.
                Assert.True(container.Resolve<IGlobalNodeLister>().TryFindBySystemName("flt.root.dx11.window", out var meta));
                ((IInternalPatch)project.MainGraph.RootPatch).CreateNode(null, new NodeCreationArgs("Window", 0, 0), new NodeInstanceCreationArguments(meta));

                var window = project.MainGraph.RootPatch.FindFirstOfType<IFlareControlState>();
                // The control handle must resolve to a Windows Forms Form, whose caption is then
                // checked.
                var form = Assert.IsAssignableFrom<Form>(Control.FromHandle(window.AttachedControl.ControlHandle));
                Assert.Equal("SeldaVik", form.Text);
                Assert.Contains(window.AttachedControl, container.Resolve<OutputWindowCollector>().AllControls);

                var presented = 0;
                ((RenderWindowNode)window).Presented += (s, e) => presented++;
                // Each frame evaluates the graph before presenting, so three frames should raise
                // Presented three times.
                for (var frame = 0; frame < 3; frame++)
                {
                    project.MainGraph.Evaluate();
                    presenter.Present();
                }
                Assert.Equal(3, presented);
                // The form is disposed inside the using, before the container; the device is
                // disposed only after the container's scope ends.
                form.Dispose();
            }
            device.Dispose();
        }

        /// <summary>
        /// A resize after a texture was drawn without a pipeline state releases the shaders of the
        /// output it replaces, so the live shader count stays as it was.
        /// </summary>
        [Fact]
        public void ResizeReleasesTheReplacedOutputsShaders()
        {
            var device = Direct3D11DeviceReadbackTests.CreateDevice();
            Direct2DRenderContext d2d;
            using (var dxgi = new SharpDX.Direct3D11.Device1(device.NativeDevicePointer).QueryInterface<SharpDX.DXGI.Device>())
                d2d = new Direct2DRenderContext(dxgi);
            var window = new RenderWindowFactory(device, d2d, null).CreateRenderWidow(new DelegateNamed(() => "Window"), new RenderWindowCreationOptions());
            var target = RenderTargetWithReadView.FromRenderTarget(device.ResourceFactory.CreateRenderTarget(new SharpDX.Size2(4, 4), SharpDX.DXGI.Format.R8G8B8A8_UNorm, false, MsaaSampleCount.One), false);
            var options = new OutputDrawOptions();

            // This first draw passes null where a pipeline state could go, and it runs before the
            // count is taken, so any shaders it creates are already counted.
            window.Output.DrawTexture(device.GraphicsContext, target.ReadView, null, ref options);
            var shaders = device.ResourceFactory.ResourceTracker.Shaders.Count;
            window.Resize();
            window.Output.DrawTexture(device.GraphicsContext, target.ReadView, null, ref options);

            // An equal count means the draw after Resize added no net shaders: any made for the
            // new output were offset by those released from the replaced one.
            Assert.Equal(shaders, device.ResourceFactory.ResourceTracker.Shaders.Count);
            window.Dispose();
            device.Dispose();
        }
    }
}
