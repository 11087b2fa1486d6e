/*
 * Puts a fixed XInput state for the first pad into Controller.Pads and reads it back through a
 * GamePadNode's controller, checking buttons, thumb scaling and trigger scaling.
 */
using SeldaVik.Nodes.RootPatch.Devices;
using SharpDX;
using SharpDX.XInput;
using Xunit;

namespace SeldaVik.Tests.Input
{
    public class GamePadTests
    {
        /// <summary>The GamePad node's controller reads the first pad.</summary>
        [Fact]
        public void ControllerDropsThumbsInsideTheDeadZoneAndTriggersUnderTheThreshold()
        {
            // LeftThumbX exactly at the dead zone reads as 0, and LeftThumbY at -32768 reads as
            // -1; a left trigger exactly at the threshold reads as 0, and 255 reads as 1.
            Controller.Pads[UserIndex.One] = new State
            {
                Gamepad = new Gamepad
                {
                    Buttons = GamepadButtonFlags.A | GamepadButtonFlags.Start | GamepadButtonFlags.DPadLeft | GamepadButtonFlags.RightShoulder,
                    LeftThumbX = Gamepad.LeftThumbDeadZone, LeftThumbY = -32768, RightThumbX = 16384,
                    LeftTrigger = Gamepad.TriggerThreshold, RightTrigger = 255
                }
            };
            try
            {
                var state = new GamePadNode().Controller.GetState();

                Assert.True(state.Buttons.A && state.Start && state.DPad.Left && state.Shoulders.Right);
                Assert.False(state.Buttons.B || state.Back || state.DPad.Right || state.Shoulders.Left);
                Assert.Equal(new Vector2(0, -1), state.LeftThumb);
                Assert.Equal(16384 / 32767f, state.RightThumb.X);
                Assert.Equal(new Vector2(0, 1), state.Trigger);
            }
            finally
            {
                // Pads is static, so removing the entry in finally keeps this state out of other
                // tests even when an assertion fails.
                Controller.Pads.Remove(UserIndex.One);
            }
        }
    }
}
