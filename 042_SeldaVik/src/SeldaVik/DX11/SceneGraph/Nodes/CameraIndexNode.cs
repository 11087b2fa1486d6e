/*
 * Picks one camera by index from a connected multi-view camera source, and falls back to default
 * camera settings when nothing is connected.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.DX11.Interfaces;
using SharpDX;
using System;

namespace SeldaVik.DX11.SceneGraph.Nodes
{
    [SceneGraphNode(Name = "CameraIndex", Category = "Camera", SubCategory = "MultiView",
                    SystemName = "flt.dx11.sg.mvcamIndex")]
    public class CameraIndexNode : AbstractCameraNode
    {

        public int Index { get; set; }


        protected override void Initialized()
        {
            // Registering Index makes it a node property that selects which camera GetCamera
            // returns.
            Container.RegisterProperty(this, () => Index);
            this.cam = new GenericHandler<IMultiViewCameraObject>(Container);
        }

        protected override void SetCamera()
        {
            // The whole camera object is replaced on each call instead of having its fields set.
            this.camera = cam.HasInterface ?  cam.Interface.GetCamera(Index)
                                             : new CameraSettings();
        }

        private GenericHandler<IMultiViewCameraObject> cam;
    }
}
