/*
 * Root node that wraps a given SpaceMouse in one SpaceMouseState, built in the constructor.
 * AssignContainer publishes that state on a "Space Mouse" event source. Evaluate does no work, so
 * graph consumers read device data through the published state object.
 */
using System;

using SeldaVik.API;
using SeldaVik.Core.Inputs;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Nodes.RootPatch.Devices
{
    [RootPatchNodeAttribute(Name = "SpaceMouse", Category = "Devices", Unique = false, SystemName = "flt.root.spacemouse")]
    public class SpaceMouseNode : IRootNodeInstance
    {
        private IEventSourcePin<SpaceMouseState> state;
        private SpaceMouseState mouseState;
        private readonly SpaceMouse spacemouse;

        public SpaceMouseNode(SpaceMouse spacemouse)
        {
            this.spacemouse = spacemouse;
            mouseState = new SpaceMouseState(spacemouse);
        }
        #region INodeInstance implementation

        public void Evaluate()
        {
          
        }

        public void AssignContainer(IRootNodeContainer container)
        {
            state = container.PinFactory.CreateEventSource<SpaceMouseState>("Space Mouse");
            state.SetState(mouseState);
        }

        #endregion

        #region IDisposable implementation

        public void Dispose()
        {
        }

        #endregion

    }
}
