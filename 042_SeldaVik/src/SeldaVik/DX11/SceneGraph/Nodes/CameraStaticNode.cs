/*
 * Supplies a camera with hard-coded near and far planes and fixed view and projection matrices,
 * with no parameters or properties. SetCamera writes the same values on every call, so the node's
 * output never changes.
 */
using SeldaVik.DX11.SceneGraph;
using SharpDX.Direct3D11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.API;
using SharpDX;
using SeldaVik.Common.Maths;
using SeldaVik.API.DX11;

namespace SeldaVik.DX11.SceneGraph.Nodes
{
    [SceneGraphNode(Name = "StaticCamera", Category="Controllers", SubCategory="Cameras", SystemName="flt.dx11.sg.staticcamera")]
    public class CameraStaticNode : AbstractCameraNode
    {
        protected override void Initialized()
        {
        }

        protected override void SetCamera()
        {
            camera.Near = 0.2f;
            camera.Far = 100.0f;                
            // SharpDX's Matrix constructor takes the sixteen values row by row, M11 through M44,
            // so the fourth row holds the view's translation.
            camera.View = new Matrix(0.9989f, -0.0142f, -0.0436f, 0f, 0.0112f, 0.9975f, -0.07f, 0f, 0.0445f, 0.0694f, 0.9966f, 0f, -0.4106f, -1.2868f, 3.1795f, 1f);
            camera.Projection = new Matrix(0.8017f, 0f, 0f, 0f, 0f, 1.388f, 0f, 0f, 0.5537f, 0.5458f, 1.002f, 1f, 0f, 0f, -0.4008f, 0f);                    
        }
    }
}
