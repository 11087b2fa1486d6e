/*
 * Works as a scene graph controller that draws the parent's geometry once for every active touch
 * point. Touch points come from a TouchManagerHandler read from the state pin when that state
 * connects, and the handlers are detached when it disconnects. Touch down and touch move both
 * store the latest Touch under its Id, and touch up removes it, so the dictionary holds only the
 * touches currently held down. Render turns each stored touch into a scale and translate matrix.
 * The Matrix property itself always returns identity.
 */
using System.Collections.Generic;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.Windows;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SharpDX;

namespace SeldaVik.Patches.DX11
{
    [SceneGraphNode(Name = "Transform",
                    Category = "Controllers",
                    SubCategory = "Touch",
                    SystemName = "flt.dx11.sg.transformtouch")]
    public class TransformTouchNode : ISceneGraphNodeInstance, IRenderableControllerObject, ITransformObject
    {

         protected ISceneGraphNodeContainer Container { get; private set; }

        #region Items

         /// <summary>
         /// Keyed by touch Id, so a move event overwrites the entry from the earlier down event
         /// instead of adding a second one.
         /// </summary>
         private Dictionary<int, Touch> positions = new Dictionary<int, Touch>();
         private TouchManagerHandler touch;

         INodeParameter<Vector3> scale;

        public bool ProvidesGeometry
        {
            get { return false; }
        }
        #endregion

        #region Graph Interfacing
        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            //Save references
            this.Container = container;

            //Bind current object
            this.Container.BindInterface<IRenderableControllerObject>(this);
            
            // The delegates are stored in fields so the same instances can be removed again in
            // UnassignTouch.
            down = t => this.positions[t.Id] = t;
            up = t => this.positions.Remove(t.Id);

            // Registering the type lets the state pin accept a TouchManagerHandler, and the
            // connect and disconnect events attach or detach the touch handlers.
            this.Container.StatePin.RegisterType<TouchManagerHandler>();
            this.Container.StatePin.StateConnected += s => AssignTouch();
            this.Container.StatePin.StateDisconnected+= s => UnassignTouch();

            this.scale = container.CreateParameter("Scale", new Vector3(1f));
        }

        TouchEventDelegate down;
        TouchEventDelegate up;

        void AssignTouch()
        {
           this.touch = this.Container.StatePin.GetState<TouchManagerHandler>();
           this.touch.TouchDown += down;

           // Move reuses the down delegate, since both only need to store the latest position.
           this.touch.TouchMove += down;
           this.touch.TouchUp += up;
        }

        void UnassignTouch()
        {
            this.touch.TouchDown -= down;

            this.touch.TouchMove -= down;
            this.touch.TouchUp -= up;
        }
        #endregion

        #region Rendering
        public void Render(SeldaVik.DX11.Interfaces.IRenderableObject parent, SceneGraphSettings settings)
        {
            foreach (Touch t in positions.Values)
            {
                // SharpDX multiplies row vectors, so scaling applies first and translation second.
                // Example: scale (1,1,1) and a touch at normalized (0.5, -0.2) place the geometry
                // at x 0.5, y -0.2, z 0.
                Matrix m = Matrix.Scaling(scale.Value) * Matrix.Translation(t.NormalizedX, t.NormalizedY, 0f);
                parent.DrawGeometry(m);

            }

        }
        #endregion

        public void Dispose()
        {
        }


        public SharpDX.Matrix Matrix
        {
            get { return SharpDX.Matrix.Identity; }
        }
    }
}
