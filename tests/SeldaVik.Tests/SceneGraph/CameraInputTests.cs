/*
 * Drives a 2D camera node with simulated mouse and key events on a WinForms control, and reads the
 * zoom back from the camera's view matrix. The control is wrapped and attached to an output window
 * collector, which reaches the camera through the container's state pin. The events are then
 * raised on the control directly, without showing a window.
 */
using System.Windows.Forms;
using FeralTic.DX11;
using SeldaVik.Core.Input;
using SeldaVik.Core.Model.Graph;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Graph.Interface;
using SeldaVik.Nodes.DX11.SceneGraph.Cameras;
using Xunit;

namespace SeldaVik.Tests.SceneGraph
{
    public class CameraInputTests
    {
        /// <summary>
        /// Exposes the control's protected event raisers so the test can send input itself; the 200
        /// by 100 client size gives the events a fixed area.
        /// </summary>
        private class Window : Control
        {
            public Window() { ClientSize = new System.Drawing.Size(200, 100); }
            public void Down(int x, int y) => OnMouseDown(new MouseEventArgs(MouseButtons.Right, 1, x, y, 0));
            /// <summary>
            /// Wheel events land at (10, 10) with no button held.
            /// </summary>
            public void Wheel(int delta) => OnMouseWheel(new MouseEventArgs(MouseButtons.None, 0, 10, 10, delta));
            public void Key(Keys key) => OnKeyDown(new KeyEventArgs(key));
        }

        // The 2D camera of part 045 follows the output windows it is given on its state
        // pin: the wheel over the window last pressed zooms, its reset key undoes the zoom.
        [Fact]
        public void Camera2dZoomsOnTheWheelOfTheFocusedWindowAndResetsOnItsKey()
        {
            using (var device = new RenderDevice(SharpDX.Direct3D11.DeviceCreationFlags.BgraSupport, 0))
            {
                var container = new SceneGraphNodeContainer(null, device, new RenderContext(device));
                container.Initialize(new Node(new NodeCreationArgs("Camera2d", 0, 0)), null, typeof(Camera2DNode));
                var windows = new OutputWindowCollector();
                var window = new Window();
                windows.AttachOutputWindow(new FlareControl(window));
                var state = new EventSourcePin<OutputWindowCollector>();
                state.SetState(windows);
                container.StatePin.Connect(state);
                var camera = (ICameraObject)container.Instance;

                // A right-button press first marks this window as the one the wheel applies to.
                window.Down(5, 5);
                window.Wheel(120);
                // One wheel notch of 120 sets the view's M11 to 1.95, compared to four decimal
                // places.
                Assert.Equal(1.95f, camera.Camera.View.M11, 4);
                window.Key(Keys.R);
                // R resets the zoom, bringing M11 back to 1.
                Assert.Equal(1f, camera.Camera.View.M11, 4);
            }
        }
    }
}
