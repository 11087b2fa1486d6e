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

    public class Factory3 : Factory { public Factory3(IntPtr nativePointer) : base(nativePointer) { } }

    public enum AlphaMode { Unspecified = 0, Premultiplied = 1, Straight = 2, Ignore = 3 }
    public enum Scaling { Stretch = 0, None = 1, AspectRatioStretch = 2 }

    public struct SwapChainDescription1
    {
        public int Width;
        public int Height;
        public Format Format;
        public RawBool Stereo;
        public SampleDescription SampleDescription;
        public Usage Usage;
        public int BufferCount;
        public Scaling Scaling;
        public SwapEffect SwapEffect;
        public AlphaMode AlphaMode;
        public SwapChainFlags Flags;
    }

    /// <summary>A swap chain made from a flip-model description, for a window or for composition.</summary>
    public class SwapChain1 : SwapChain
    {
        public SwapChain1(Factory3 factory, ComObject device, ref SwapChainDescription1 description)
            : base(factory, device, new SwapChainDescription
            {
                ModeDescription = new ModeDescription(description.Width, description.Height, new Rational(60, 1), description.Format),
                SampleDescription = description.SampleDescription,
                Usage = description.Usage,
                BufferCount = description.BufferCount,
                IsWindowed = true,
                SwapEffect = description.SwapEffect,
                Flags = description.Flags
            })
        {
            // Description1 keeps the description as it was given, because ResizeBuffers changes
            // only the legacy Description; DXGI's GetDesc1 reports the new buffer size and format.
            Description1 = description;
        }

        public SwapChainDescription1 Description1 { get; private set; }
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

        /// <summary>The back buffer as a Direct3D 11 texture: the texture type's own
        /// FromSwapChain (Resource.FromSwapChain) makes it, this assembly knowing no textures.</summary>
        public T GetBackBuffer<T>(int index) where T : ComObject
        {
            // Works only for a T that has a public static FromSwapChain, which is found by
            // reflection; SharpDX instead asks DXGI for the buffer by interface and wraps the
            // native pointer.
            var fromSwapChain = typeof(T).GetMethod("FromSwapChain", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.FlattenHierarchy);
            return (T)fromSwapChain.MakeGenericMethod(typeof(T)).Invoke(null, new object[] { this, index });
        }

        /// <summary>
        /// Ignores the sync interval and the flags, PresentFlags.Test included, and returns Ok
        /// after counting a frame; DXGI shows the back buffer and can return errors or an occlusion
        /// status.
        /// </summary>
        public Result Present(int syncInterval, PresentFlags flags)
        {
            PresentCount++;
            return Result.Ok;
        }

        public void ResizeBuffers(int bufferCount, int width, int height, Format newFormat, SwapChainFlags swapChainFlags)
        {
            if (bufferCount > 0) description.BufferCount = bufferCount;
            // A width or height of 0 is stored as 0, where DXGI takes the window's client size
            // instead.
            description.ModeDescription.Width = width;
            description.ModeDescription.Height = height;
            if (newFormat != Format.Unknown) description.ModeDescription.Format = newFormat;
            description.Flags = swapChainFlags;
            BuffersResized?.Invoke(this, EventArgs.Empty);
        }
    }
}
