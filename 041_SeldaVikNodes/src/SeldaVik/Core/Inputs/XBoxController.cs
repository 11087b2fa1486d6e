/*
 * Polls the first XInput controller and turns its raw state into normalized values: buttons as
 * flags, sticks in -1..1 after a dead zone and triggers in 0..1 after a threshold. Vibrate sets
 * both motor speeds. Neither method touches the device while it is disconnected.
 */
using System;
using SharpDX;
using SharpDX.XInput;

namespace SeldaVik.Core.Inputs
{
    /// <summary>
    /// The first XBox controller. GetState reads it (an empty state while none is connected) and
    /// Vibrate drives its two motors with speeds in 0..1.
    /// </summary>
    public class XBoxController
    {
        private readonly Controller controller = new Controller(UserIndex.One);

        private static float Axis(short value, short deadZone)
        {
            // Inside the dead zone the axis reads 0. Outside it the raw value is divided as it is,
            // so the reading jumps from 0 to the dead zone's fraction of full scale instead of
            // starting again from 0.
            if (Math.Abs((int)value) <= deadZone)
                return 0f;
            // A raw -32768 divides to slightly below -1, so it is clamped.
            return Math.Max(-1f, value / 32767f);
        }

        private static float Trigger(byte value)
        {
            // Values up to the threshold read 0; others read value / 255, so 255 gives 1.
            return value <= Gamepad.TriggerThreshold ? 0f : value / 255f;
        }

        public XBoxControllerState GetState()
        {
            var result = new XBoxControllerState();
            // Every field keeps its default, so callers get a released, centred state.
            if (!controller.IsConnected)
                return result;

            Gamepad pad = controller.GetState().Gamepad;
            GamepadButtonFlags b = pad.Buttons;
            result.Back = b.HasFlag(GamepadButtonFlags.Back);
            result.Start = b.HasFlag(GamepadButtonFlags.Start);
            result.Buttons = new XBoxControllerState.FaceButtons { A = b.HasFlag(GamepadButtonFlags.A), B = b.HasFlag(GamepadButtonFlags.B), X = b.HasFlag(GamepadButtonFlags.X), Y = b.HasFlag(GamepadButtonFlags.Y) };
            result.DPad = new XBoxControllerState.DirectionalPad { Left = b.HasFlag(GamepadButtonFlags.DPadLeft), Right = b.HasFlag(GamepadButtonFlags.DPadRight), Down = b.HasFlag(GamepadButtonFlags.DPadDown), Up = b.HasFlag(GamepadButtonFlags.DPadUp) };
            result.Shoulders = new XBoxControllerState.ShoulderButtons { Left = b.HasFlag(GamepadButtonFlags.LeftShoulder), Right = b.HasFlag(GamepadButtonFlags.RightShoulder) };
            result.LeftThumb = new Vector2(Axis(pad.LeftThumbX, Gamepad.LeftThumbDeadZone), Axis(pad.LeftThumbY, Gamepad.LeftThumbDeadZone));
            result.RightThumb = new Vector2(Axis(pad.RightThumbX, Gamepad.RightThumbDeadZone), Axis(pad.RightThumbY, Gamepad.RightThumbDeadZone));
            result.Trigger = new Vector2(Trigger(pad.LeftTrigger), Trigger(pad.RightTrigger));
            return result;
        }

        public void Vibrate(float left, float right)
        {
            if (!controller.IsConnected)
                return;
            // Each speed is clamped to 0..1 and scaled to 0..65535; 0.5 gives 32767.
            controller.SetVibration(new Vibration
            {
                LeftMotorSpeed = (ushort)(MathUtil.Clamp(left, 0f, 1f) * ushort.MaxValue),
                RightMotorSpeed = (ushort)(MathUtil.Clamp(right, 0f, 1f) * ushort.MaxValue)
            });
        }
    }
}
