// Stand-in for SharpDX.DXGI (see README.md): a swap chain keeps its description; Present
// shows nothing, as there is no display adapter here.
using SharpDX.Mathematics.Interop;
using System;

namespace SharpDX.DXGI
{
    public enum PresentFlags { None = 0, DoNotSequence = 2, Test = 1, Restart = 4 }
    [Flags] public enum SwapChainFlags { None = 0, AllowModeSwitch = 2 }
    public enum SwapEffect { Discard = 0, Sequential = 1, FlipSequential = 3, FlipDiscard = 4 }
    [Flags] public enum Usage { ShaderInput = 16, RenderTargetOutput = 32, BackBuffer = 64, Shared = 128, ReadOnly = 256, DiscardOnPresent = 512, UnorderedAccess = 1024 }

    public struct Rational
    {
        public int Numerator;
        public int Denominator;
        public Rational(int numerator, int denominator) { Numerator = numerator; Denominator = denominator; }
    }

    public struct SampleDescription
    {
        public int Count;
        public int Quality;
        public SampleDescription(int count, int quality) { Count = count; Quality = quality; }
    }

    public struct ModeDescription
    {
        public int Width;
        public int Height;
        public Rational RefreshRate;
        public Format Format;
        public ModeDescription(int width, int height, Rational refreshRate, Format format)
        {
            Width = width; Height = height; RefreshRate = refreshRate; Format = format;
        }
    }

    public struct SwapChainDescription
    {
        public ModeDescription ModeDescription;
        public SampleDescription SampleDescription;
        public Usage Usage;
        public int BufferCount;
        public IntPtr OutputHandle;
        public RawBool IsWindowed;
        public SwapEffect SwapEffect;
        public SwapChainFlags Flags;
    }

    public class Factory : StandInObject
    {
        public Factory() { }
        public Factory(IntPtr nativePointer) : base(nativePointer) { }
    }

    public class Surface : StandInObject
    {
        public Surface(IntPtr nativePointer) : base(nativePointer) { }
    }

    public class SwapChain : StandInObject
    {
        private SwapChainDescription description;

        public SwapChain(Factory factory, ComObject device, SwapChainDescription description)
        {
            Device = device;
            this.description = description;
        }

        /// <summary>The device the chain was made for.</summary>
        public ComObject Device { get; private set; }

        public SwapChainDescription Description { get { return description; } }

        /// <summary>Counts the frames presented.</summary>
        public int PresentCount { get; private set; }

        /// <summary>Raised when the buffers change size, so that a back buffer made from them can follow.</summary>
        public event EventHandler BuffersResized;

        public Result Present(int syncInterval, PresentFlags flags)
        {
            PresentCount++;
            return Result.Ok;
        }

        public void ResizeBuffers(int bufferCount, int width, int height, Format newFormat, SwapChainFlags swapChainFlags)
        {
            if (bufferCount > 0) description.BufferCount = bufferCount;
            description.ModeDescription.Width = width;
            description.ModeDescription.Height = height;
            if (newFormat != Format.Unknown) description.ModeDescription.Format = newFormat;
            description.Flags = swapChainFlags;
            BuffersResized?.Invoke(this, EventArgs.Empty);
        }
    }
}
