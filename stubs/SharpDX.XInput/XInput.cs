// Stand-in for SharpDX.XInput (see README.md), the XBox controller device: only the members the
// program calls. No XInput runtime is here: the stand-in machine has a pad connected at each
// UserIndex that has a state in Controller.Pads (none unless set); GetState reads that state (an
// empty one while none is connected); SetVibration keeps what was set.
using System;
using System.Collections.Generic;

namespace SharpDX.XInput
{
    public enum UserIndex { One = 0, Two = 1, Three = 2, Four = 3, Any = 255 }

    [Flags]
    public enum GamepadButtonFlags : short
    {
        None = 0,
        DPadUp = 1,
        DPadDown = 2,
        DPadLeft = 4,
        DPadRight = 8,
        Start = 16,
        Back = 32,
        LeftThumb = 64,
        RightThumb = 128,
        LeftShoulder = 256,
        RightShoulder = 512,
        A = 4096,
        B = 8192,
        X = 16384,
        Y = unchecked((short)32768)
    }

    public struct Gamepad
    {
        public const short LeftThumbDeadZone = 7849;
        public const short RightThumbDeadZone = 8689;
        public const byte TriggerThreshold = 30;

        public GamepadButtonFlags Buttons;
        public byte LeftTrigger;
        public byte RightTrigger;
        public short LeftThumbX;
        public short LeftThumbY;
        public short RightThumbX;
        public short RightThumbY;
    }

    public struct State
    {
        public int PacketNumber;
        public Gamepad Gamepad;
    }

    public struct Vibration
    {
        public ushort LeftMotorSpeed;
        public ushort RightMotorSpeed;
    }

    public class Controller
    {
        public Controller(UserIndex userIndex)
        {
            UserIndex = userIndex;
        }

        /// <summary>
        /// The pads connected to the stand-in machine, with the state each reads, by UserIndex.
        /// </summary>
        public static Dictionary<UserIndex, State> Pads { get; } = new Dictionary<UserIndex, State>();

        public UserIndex UserIndex { get; private set; }

        public bool IsConnected => Pads.ContainsKey(UserIndex);

        public Vibration Vibration { get; private set; }

        public State GetState()
        {
            State state;
            Pads.TryGetValue(UserIndex, out state);
            return state;
        }

        public Result SetVibration(Vibration vibration)
        {
            Vibration = vibration;
            return Result.Ok;
        }
    }
}
