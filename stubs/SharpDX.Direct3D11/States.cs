// Stand-in for SharpDX.Direct3D11 (see README.md): pipeline states, input layouts and shaders
// keep what they were made from.
using SharpDX.DXGI;
using SharpDX.Mathematics.Interop;
using System;

namespace SharpDX.Direct3D11
{
    public enum BlendOption { Zero = 1, One = 2, SourceColor = 3, InverseSourceColor = 4, SourceAlpha = 5, InverseSourceAlpha = 6, DestinationAlpha = 7, InverseDestinationAlpha = 8, DestinationColor = 9, InverseDestinationColor = 10, SourceAlphaSaturate = 11, BlendFactor = 14, InverseBlendFactor = 15 }
    public enum BlendOperation { Add = 1, Subtract = 2, ReverseSubtract = 3, Minimum = 4, Maximum = 5 }
    [Flags] public enum ColorWriteMaskFlags : byte { None = 0, Red = 1, Green = 2, Blue = 4, Alpha = 8, All = 15 }
    public enum LogicOperation { Clear = 0, Set, Copy, CopyInverted, Noop, Invert, And, Nand, Or, Nor, Xor, Equiv, AndReverse, AndInverted, OrReverse, OrInverted }
    public enum Comparison { Never = 1, Less = 2, Equal = 3, LessEqual = 4, Greater = 5, NotEqual = 6, GreaterEqual = 7, Always = 8 }
    public enum DepthWriteMask { Zero = 0, All = 1 }
    public enum StencilOperation { Keep = 1, Zero = 2, Replace = 3, IncrementAndClamp = 4, DecrementAndClamp = 5, Invert = 6, Increment = 7, Decrement = 8 }
    public enum FillMode { Wireframe = 2, Solid = 3 }
    public enum CullMode { None = 1, Front = 2, Back = 3 }
    /// <summary>
    /// Only five filter modes are named here, whereas SharpDX names every Direct3D 11 filter mode;
    /// any other mode has to be given by casting its number.
    /// </summary>
    public enum Filter { MinMagMipPoint = 0, MinMagMipLinear = 0x15, Anisotropic = 0x55, ComparisonMinMagMipPoint = 0x80, ComparisonMinMagMipLinear = 0x95 }

    public struct RenderTargetBlendDescription
    {
        public RawBool IsBlendEnabled;
        public BlendOption SourceBlend;
        public BlendOption DestinationBlend;
        public BlendOperation BlendOperation;
        public BlendOption SourceAlphaBlend;
        public BlendOption DestinationAlphaBlend;
        public BlendOperation AlphaBlendOperation;
        public ColorWriteMaskFlags RenderTargetWriteMask;
    }

    public struct RenderTargetBlendDescription1
    {
        public RawBool IsBlendEnabled;
        public RawBool IsLogicOperationEnabled;
        public BlendOption SourceBlend;
        public BlendOption DestinationBlend;
        public BlendOperation BlendOperation;
        public BlendOption SourceAlphaBlend;
        public BlendOption DestinationAlphaBlend;
        public BlendOperation AlphaBlendOperation;
        public LogicOperation LogicOperation;
        public ColorWriteMaskFlags RenderTargetWriteMask;
    }

    public struct BlendStateDescription
    {
        public RawBool AlphaToCoverageEnable;
        public RawBool IndependentBlendEnable;
        private RenderTargetBlendDescription[] renderTarget;

        /// <summary>The eight targets' blends; copies of a description share the array.</summary>
        public RenderTargetBlendDescription[] RenderTarget
        {
            get { return renderTarget ?? (renderTarget = new RenderTargetBlendDescription[8]); }
        }

        /// <summary>A copy with its own targets, as a state keeps the description it was made from.</summary>
        internal BlendStateDescription Snapshot()
        {
            var copy = this;
            copy.renderTarget = (RenderTargetBlendDescription[])RenderTarget.Clone();
            return copy;
        }
    }

    public struct BlendStateDescription1
    {
        public RawBool AlphaToCoverageEnable;
        public RawBool IndependentBlendEnable;
        private RenderTargetBlendDescription1[] renderTarget;

        public RenderTargetBlendDescription1[] RenderTarget
        {
            get { return renderTarget ?? (renderTarget = new RenderTargetBlendDescription1[8]); }
        }

        internal BlendStateDescription1 Snapshot()
        {
            var copy = this;
            copy.renderTarget = (RenderTargetBlendDescription1[])RenderTarget.Clone();
            return copy;
        }
    }

    public struct DepthStencilOperationDescription
    {
        public StencilOperation FailOperation;
        public StencilOperation DepthFailOperation;
        public StencilOperation PassOperation;
        public Comparison Comparison;
    }

    public struct DepthStencilStateDescription
    {
        public RawBool IsDepthEnabled;
        public DepthWriteMask DepthWriteMask;
        public Comparison DepthComparison;
        public RawBool IsStencilEnabled;
        public byte StencilReadMask;
        public byte StencilWriteMask;
        public DepthStencilOperationDescription FrontFace;
        public DepthStencilOperationDescription BackFace;
    }

    public struct RasterizerStateDescription
    {
        public FillMode FillMode;
        public CullMode CullMode;
        public RawBool IsFrontCounterClockwise;
        public int DepthBias;
        public float DepthBiasClamp;
        public float SlopeScaledDepthBias;
        public RawBool IsDepthClipEnabled;
        public RawBool IsScissorEnabled;
        public RawBool IsMultisampleEnabled;
        public RawBool IsAntialiasedLineEnabled;
    }

    public class BlendState : DeviceChild
    {
        /// <summary>
        /// Each call makes a new state object here, and the description's values go unchecked;
        /// Direct3D 11 checks them and hands back the existing object when a state with an
        /// identical description already exists.
        /// </summary>
        public BlendState(Device device, BlendStateDescription description) : base(device)
        {
            Description = description.Snapshot();
        }

        protected BlendState(Device device) : base(device) { }

        public BlendStateDescription Description { get; private set; }
    }

    public class BlendState1 : BlendState
    {
        public BlendState1(Device1 device, BlendStateDescription1 description) : base(device)
        {
            Description1 = description.Snapshot();
        }

        public BlendStateDescription1 Description1 { get; private set; }
    }

    public class DepthStencilState : DeviceChild
    {
        public DepthStencilState(Device device, DepthStencilStateDescription description) : base(device)
        {
            Description = description;
        }

        public DepthStencilStateDescription Description { get; private set; }
    }

    public class RasterizerState : DeviceChild
    {
        /// <summary>
        /// As with blend states, a new object is made on each call, and nothing in the description
        /// is checked.
        /// </summary>
        public RasterizerState(Device device, RasterizerStateDescription description) : base(device)
        {
            Description = description;
        }

        public RasterizerStateDescription Description { get; private set; }
    }

    public class InputLayout : DeviceChild
    {
        /// <summary>
        /// The shader bytecode is ignored here, so the elements are never matched against the
        /// shader's input signature; Direct3D 11 fails the creation when they do not match.
        /// </summary>
        public InputLayout(Device device, byte[] shaderBytecode, InputElement[] elements) : base(device)
        {
            Elements = elements;
        }

        public InputLayout(Device device, SharpDX.D3DCompiler.ShaderSignature signature, InputElement[] elements) : this(device, signature.Data, elements)
        {
        }

        /// <summary>Wraps the layout a pointer stands for.</summary>
        public InputLayout(IntPtr nativePointer) : base(nativePointer)
        {
            Elements = Original<InputLayout>()?.Elements;
        }

        public InputElement[] Elements { get; private set; }
    }
}
