/*
 * Scene graph node that exposes a viewport built from four integer parameters through
 * IViewPortObject.
 */
using SharpDX;
using SharpDX.Direct3D11;

using FeralTic.DX11.Resources;
using FeralTic.DX11;

using SeldaVik.API.DX11;
using SeldaVik.API;

using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;

namespace SeldaVik.Patches.DX11
{
    [SceneGraphNode(Name = "Viewport", Category = "", SubCategory = "", SystemName = "flt.dx11.sg.viewport")]
    public class ViewportNode : ISceneGraphNodeInstance, IViewPortObject
    {
        protected ISceneGraphNodeContainer Container { get; private set; }


        public Viewport Viewport
        {
            get
            {
                // Built fresh on each read from the current X, Y, Width and Height; the defaults
                // give a 1024 by 768 viewport at the origin.
                return new Viewport(this.x.Value, this.y.Value, this.w.Value, this.h.Value);
            }
        }

        private INodeParameter<int> x, y, w, h;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.Container = container;
            this.x = Container.CreateParameter<int>("X", 0);
            this.y = Container.CreateParameter<int>("Y", 0);
            this.w = Container.CreateParameter<int>("Width", 1024);
            this.h = Container.CreateParameter<int>("Height", 768);
            // The parameters are created before the interface is bound, so any Viewport read made
            // through it finds them.
            this.Container.BindInterface<IViewPortObject>(this);
        }

        public void Dispose()
        {

        }
    }
}
