using SharpDX;

namespace SeldaVik.Core.Inputs
{
    /// <summary>
    /// One sample of an XBox controller: buttons as pressed or not, thumbs in -1..1 (0 inside
    /// the dead zone), triggers in 0..1 as X (left) and Y (right).
    /// </summary>
    public class XBoxControllerState
    {
        public struct FaceButtons
        {
            public bool A, B, X, Y;
        }

        public struct DirectionalPad
        {
            public bool Left, Right, Down, Up;
        }

        public struct ShoulderButtons
        {
            public bool Left, Right;
        }

        public bool Back;
        public bool Start;
        public FaceButtons Buttons;
        public DirectionalPad DPad;
        public ShoulderButtons Shoulders;
        public Vector2 LeftThumb;
        public Vector2 RightThumb;
        public Vector2 Trigger;
    }
}
