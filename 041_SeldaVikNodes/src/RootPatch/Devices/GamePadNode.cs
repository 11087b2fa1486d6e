/*
 * Exposes a game controller to the graph in two parts. GamePadNode is a root node that owns one
 * XBoxController and publishes it on a "Controller" event source. GamePadProxyNode receives that
 * root instance through AssignInstance and creates its own pins in AssignContainer. On each
 * Evaluate it polls the controller state, converts pressed flags to 0 or 1 vector components, and
 * sends the Vibration sink back to the controller. Both assignment calls must run before Evaluate,
 * because Evaluate dereferences the instance and every pin.
 */
using System;

using SharpDX;

using SeldaVik.API;
using SeldaVik.Core.Inputs;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Nodes.RootPatch.Devices
{
    [RootPatchNodeAttribute(Name = "GamePad", Category = "Devices", Unique = false, SystemName = "flt.root.gamepad")]
    public class GamePadNode: IRootNodeInstance
    {
        private IEventSourcePin<XBoxController> state;
        private XBoxController controller;

        /// <summary>
        /// The controller is created here, so it exists before AssignContainer publishes it and
        /// before any proxy reads it through Controller.
        /// </summary>
        public GamePadNode()
        {
            controller = new XBoxController();
        }
        #region INodeInstance implementation

        public void Evaluate()
        {
            
        }

        public void AssignContainer(IRootNodeContainer container)
        {
            state = container.PinFactory.CreateEventSource<XBoxController>("Controller");
            state.SetState(controller);
        }

        #endregion

        #region IDisposable implementation

        public void Dispose()
        {
        }

        #endregion

        public XBoxController Controller
        {
            get { return controller; }
        }
    }


    /// <summary>
    /// The attribute ties this proxy to GamePadNode, and its Evaluate reads and drives the
    /// controller held by that root instance.
    /// </summary>
    [ProxyNodeAttribute( NodeType=typeof(GamePadNode))]
    public class GamePadProxyNode : IProxyNodeInstance<GamePadNode>
    {
        private GamePadNode mn;
        GenericDataSourcePin<bool> start;
        GenericDataSourcePin<bool> back;

        GenericDataSourcePin<Vector4> directionalPad;
        GenericDataSourcePin<Vector4> buttons;

        GenericDataSourcePin<Vector2> leftthumb;
        GenericDataSourcePin<Vector2> rightthumb;
        GenericDataSourcePin<Vector2> trigger;
        GenericDataSourcePin<Vector2> shoulders;

        GenericDataSinkPin<Vector2> vibration;


        public GamePadNode RealInstance
        {
            get { return mn; }
        }

        public void AssignInstance(GamePadNode instance)
        {
            mn = instance;
        }

        public void Evaluate()
        {
            // State is polled once per Evaluate, and every output below comes from this one
            // snapshot.
            XBoxControllerState controllerstate = mn.Controller.GetState();

            back.Value = controllerstate.Back;
            start.Value = controllerstate.Start;

            // Components are A, B, X, Y in that order. With only B and Y pressed, the value is (0,
            // 1, 0, 1).
            buttons.Value = new Vector4(controllerstate.Buttons.A ? 1 : 0, controllerstate.Buttons.B ? 1 : 0, controllerstate.Buttons.X ? 1 : 0, controllerstate.Buttons.Y ? 1 : 0);
            // Components are Left, Right, Down, Up. With only Up pressed, the value is (0, 0, 0,
            // 1).
            directionalPad.Value = new Vector4(controllerstate.DPad.Left ? 1 : 0, controllerstate.DPad.Right ? 1 : 0, controllerstate.DPad.Down ? 1 : 0, controllerstate.DPad.Up ? 1 : 0);

            leftthumb.Value = controllerstate.LeftThumb;
            rightthumb.Value = controllerstate.RightThumb;

            trigger.Value = controllerstate.Trigger;        
            shoulders.Value = new Vector2(controllerstate.Shoulders.Left ? 1 : 0, controllerstate.Shoulders.Right ? 1 : 0);
            // Vibrate runs on every Evaluate, with X and Y of the sink as its two arguments,
            // whether or not the sink changed.
            mn.Controller.Vibrate(vibration.Value.X, vibration.Value.Y);
        }

        public void AssignContainer(IAutomatonNodeContainer container)
        {
            start = container.CreateSource<bool>("Start");
            back = container.CreateSource<bool>("Back");
            directionalPad = container.CreateSource<Vector4>("DPad");
            buttons = container.CreateSource<Vector4>("Buttons");
            leftthumb = container.CreateSource<Vector2>("Left Thumb");
            rightthumb = container.CreateSource<Vector2>("Right Thumb");
            trigger = container.CreateSource<Vector2>("Triggers");
            shoulders = container.CreateSource<Vector2>("Shoulders");

            vibration = container.CreateSink<Vector2>("Vibration");
        }

        #region IDisposable implementation

        public void Dispose()
        {
        }

        #endregion

    }
}
