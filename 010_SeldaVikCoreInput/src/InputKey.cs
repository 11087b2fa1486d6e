namespace SeldaVik.Core.Input
{
    /// <summary>
    /// A keyboard key; the values are the Windows virtual-key codes, so KeyConverter maps a
    /// Windows Forms key code to it directly.
    /// </summary>
    public enum InputKey
    {
        None = 0,
        Back = 8,
        Tab = 9,
        Return = 13,
        Shift = 16,
        Control = 17,
        Alt = 18,
        Pause = 19,
        Escape = 27,
        Space = 32,
        PageUp = 33,
        PageDown = 34,
        End = 35,
        Home = 36,
        Left = 37,
        Up = 38,
        Right = 39,
        Down = 40,
        Insert = 45,
        Delete = 46,
        D0 = 48, D1, D2, D3, D4, D5, D6, D7, D8, D9,
        A = 65, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        NumPad0 = 96, NumPad1, NumPad2, NumPad3, NumPad4, NumPad5, NumPad6, NumPad7, NumPad8, NumPad9,
        Multiply = 106,
        Add = 107,
        Subtract = 109,
        Decimal = 110,
        Divide = 111,
        F1 = 112, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }
}
