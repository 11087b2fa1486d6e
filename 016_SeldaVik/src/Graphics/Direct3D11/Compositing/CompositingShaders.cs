/*
 * Groups of pixel shader variants for full-screen compositing and post-processing effects, each
 * wrapped in a disposable collection that turns caller options into a PipelineState. Every class
 * gets the full-screen triangle shader collection from the device's ShaderCollectionFactory in its
 * constructor. Its getters pass that collection's vertex shader, together with one pixel shader
 * variant, to PipelineState.VSPS. Dispose hands the collection back through Release. The pixel
 * shader fields are described by attributes naming an effect file, an entry point and macros, and
 * no member here assigns them, so they must already hold compiled shaders before any getter runs.
 * Array fields hold one variant per macro combination, and the getters turn enum and bool
 * arguments into an index into them.
 */
using System;
using SharpDX.Direct3D11;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Compositing {
	/// <summary>
	/// Holds an unmasked and a masked variant of the same entry point, differing only by USE_MASK
	/// set to 1. The caller chooses between them by calling GetPipelineState or
	/// GetPipelineStateMask, so the mask choice lives in the method name rather than in a
	/// parameter.
	/// </summary>
	[ShaderCollection("Disc blur", SchaderCollectionStorage.PreferShared)]
	public sealed class DiscBlurShaders : IDisposable {
		const string baseEffectPath = "/fx/compositing/effects/";
		
		/// <summary>
		/// Kept so that Dispose can reach the same ShaderCollectionFactory that supplied
		/// triShaders.
		/// </summary>
		Direct3D11GraphicsDevice graphicsDevice;
		/// <summary>
		/// Shared full-screen triangle collection; it comes from the factory rather than being
		/// built here, so it is returned with Release instead of being disposed.
		/// </summary>
		FullScreenTriangleShaders triShaders;
		
		[ShaderDescriptor(baseEffectPath + "/DiscBlur.fx", "PS", ShaderByteCodeType.PixelShader)]
		PixelShaderResource ps;
		
		[ShaderDescriptor(baseEffectPath + "/DiscBlur.fx", "PS", ShaderByteCodeType.PixelShader)]
		[ShaderMacro("USE_MASK", "1")]
		PixelShaderResource ps_mask;

		public PipelineState GetPipelineState () {
			return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps);
		}

		public PipelineState GetPipelineStateMask () {
			return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_mask);
		}

		public DiscBlurShaders (Direct3D11GraphicsDevice graphicsDevice) {
			this.graphicsDevice = graphicsDevice;
			// Every construction takes one collection from the factory, and only Dispose gives it
			// back, so each instance must be disposed for that pairing to hold.
			this.triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>();
		}

		public void Dispose () {
			// Returns the shared collection first, then disposes the two pixel shaders held
			// directly by this object.
			graphicsDevice.ShaderCollectionFactory.Release(triShaders);
			Utilities.SafeDispose(ref ps);
			Utilities.SafeDispose(ref ps_mask);
		}
	}
	
	/// <summary>
	/// Two arrays of PS_Raw and PS_Blend variants, each compiled with and without the mask.
	/// </summary>
	[ShaderCollection("Displacement map", SchaderCollectionStorage.PreferShared)]
	public sealed class DisplacementMapShaders : IDisposable {
		const string baseEffectPath = "/fx/compositing/effects/";
		
		Direct3D11GraphicsDevice graphicsDevice;
		FullScreenTriangleShaders triShaders;
		
		/// <summary>
		/// Read at index 0 for the unmasked variant and index 1 for the masked one, as
		/// GetPipelineState indexes it.
		/// </summary>
		[ShaderDescriptor(baseEffectPath + "/DisplacementMap.fx", "PS_Raw", ShaderByteCodeType.PixelShader)]
		[ShaderBoolMacro("USE_MASK", ShaderBoolMacro.Mode.ZeroOne)]
		PixelShaderResource[] psRaw;

		[ShaderDescriptor(baseEffectPath + "/DisplacementMap.fx", "PS_Blend", ShaderByteCodeType.PixelShader)]
		[ShaderBoolMacro("USE_MASK", ShaderBoolMacro.Mode.ZeroOne)]
		PixelShaderResource[] psBlend;

		/// <summary>
		/// applyBlend chooses the array and useMask chooses the slot inside it; for example,
		/// applyBlend true and useMask false give psBlend[0], the unmasked blend variant.
		/// </summary>
		public PipelineState GetPipelineState (bool applyBlend, bool useMask) {
			var pixelShaders = applyBlend ? psBlend : psRaw;

			int index = 0;
			if (useMask)
				index++;

			return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, pixelShaders[index]);
		}

		public DisplacementMapShaders (Direct3D11GraphicsDevice graphicsDevice) {
			this.graphicsDevice = graphicsDevice;
			this.triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>();
		}

		public void Dispose () {
			graphicsDevice.ShaderCollectionFactory.Release(triShaders);
			Utilities.SafeDisposeAll(psRaw);
			Utilities.SafeDisposeAll(psBlend);
		}
	}

	[ShaderCollection("Extract channels", SchaderCollectionStorage.PreferShared)]
	public sealed class ExtractChannelShaders : IDisposable {
		const string baseEffectPath = "/fx/compositing/effects/";
		
		Direct3D11GraphicsDevice graphicsDevice;
		FullScreenTriangleShaders triShaders;
		
		/// <summary>
		/// Indexed by the integer value of a ColorChannel, so the array order must follow that
		/// enum's values.
		/// </summary>
		[ShaderDescriptor(baseEffectPath + "/ExtractChannel.fx", "PS_AllChannels", ShaderByteCodeType.PixelShader)]
		[ShaderEnumMacroRange("EXTRACT_CHANNEL_INDEX", typeof(ColorChannel))]
		PixelShaderResource[] pixelShaders_allchannels;
		
		[ShaderDescriptor(baseEffectPath + "/ExtractChannel.fx", "PS_SingleChannel", ShaderByteCodeType.PixelShader)]
		[ShaderEnumMacroRange("EXTRACT_CHANNEL_INDEX", typeof(ColorChannel))]
		PixelShaderResource[] pixelShaders_singleChannels;

		/// <summary>
		/// singleChannel chooses the array and the channel chooses the slot; a ColorChannel value
		/// with no matching slot throws IndexOutOfRangeException at the array access.
		/// </summary>
		public PipelineState GetPipelineState (ColorChannel colorChannel, bool singleChannel) {
			if (singleChannel)
				return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, pixelShaders_singleChannels[(int) colorChannel]);
			else 
				return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, pixelShaders_allchannels[(int) colorChannel]);
		}

		public ExtractChannelShaders (Direct3D11GraphicsDevice graphicsDevice) {
			this.graphicsDevice = graphicsDevice;
			this.triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>();
		}

		public void Dispose () {
			graphicsDevice.ShaderCollectionFactory.Release(triShaders);
			Utilities.SafeDisposeAll(pixelShaders_allchannels);
			Utilities.SafeDisposeAll(pixelShaders_singleChannels);
		}
	}

	/// <summary>
	/// Same mask and no-mask pair structure as DiscBlurShaders, built from the FastPixelizeOrBlur
	/// effect file.
	/// </summary>
	[ShaderCollection("Fast blur", SchaderCollectionStorage.PreferShared)]
	public sealed class FastPixelizeOrBlurShaders : IDisposable {
		const string baseEffectPath = "/fx/compositing/effects/";
		
		Direct3D11GraphicsDevice graphicsDevice;
		FullScreenTriangleShaders triShaders;
		
		[ShaderDescriptor(baseEffectPath + "/FastPixelizeOrBlur.fx", "PS", ShaderByteCodeType.PixelShader)]
		PixelShaderResource ps;
		
		[ShaderDescriptor(baseEffectPath + "/FastPixelizeOrBlur.fx", "PS", ShaderByteCodeType.PixelShader)]
		[ShaderMacro("USE_MASK", "1")]
		PixelShaderResource ps_mask;

		public PipelineState GetPipelineState () {
			return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps);
		}

		public PipelineState GetPipelineStateMask () {
			return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_mask);
		}

		public FastPixelizeOrBlurShaders (Direct3D11GraphicsDevice graphicsDevice) {
			this.graphicsDevice = graphicsDevice;
			this.triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>();
		}

		public void Dispose () {
			graphicsDevice.ShaderCollectionFactory.Release(triShaders);
			Utilities.SafeDispose(ref ps);
			Utilities.SafeDispose(ref ps_mask);
		}
	}

    [ShaderCollection("Fxaa", SchaderCollectionStorage.PreferShared)]
	public sealed class FxaaShaders : IDisposable {
		const string baseEffectPath = "/fx/scene/postprocessing/";

		/// <summary>
		/// The explicit values 0 to 4 double as indices into pixelShaders, so adding or renumbering
		/// a member changes which preset variant is picked.
		/// </summary>
		public enum FxaaQuality {
			Lowest = 0,
			Low = 1,
			Medium = 2,
			High = 3,
			Highest = 4
		}
		
		Direct3D11GraphicsDevice graphicsDevice;
		FullScreenTriangleShaders triShaders;
		
		[ShaderDescriptor(baseEffectPath + "/fxaa.fx", "PS", ShaderByteCodeType.PixelShader)]
		[ShaderEnumMacroRange("FXAA_PRESET", typeof(FxaaQuality))]
		PixelShaderResource[] pixelShaders;

		public PipelineState GetPipelineState (FxaaQuality quality) {
			// The cast gives the array position directly; for example, High is 3 and selects
			// pixelShaders[3].
			var shader = pixelShaders[(int) quality];
			return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, shader);
		}

		public FxaaShaders (Direct3D11GraphicsDevice graphicsDevice) {
			this.graphicsDevice = graphicsDevice;
			this.triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>();
		}

		public void Dispose () {
			graphicsDevice.ShaderCollectionFactory.Release(triShaders);
			Utilities.SafeDisposeAll(pixelShaders);
		}
	}

	[ShaderCollection("Generate Normal Map", SchaderCollectionStorage.PreferShared)]
	public sealed class GenerateNormalMapShaders : IDisposable {
		const string baseEffectPath = "/fx/compositing/effects/";
		
		Direct3D11GraphicsDevice graphicsDevice;
		FullScreenTriangleShaders triShaders;
		
		/// <summary>
		/// One variant per ColorChannel value, read by GetPipelineStateMultiChannel with the
		/// channel cast to int.
		/// </summary>
		[ShaderDescriptor(baseEffectPath + "/GenerateNormalMap.fx", "PS_MultiChannel", ShaderByteCodeType.PixelShader)]
		[ShaderEnumMacroRange("CHANNEL_MODE", typeof(ColorChannel))]
		PixelShaderResource[] pixelShaders_multichannel;
		
		/// <summary>
		/// A single variant compiled without macros, returned by GetPipelineStateSingleChannel,
		/// which takes no channel argument.
		/// </summary>
		[ShaderDescriptor(baseEffectPath + "/GenerateNormalMap.fx", "PS_SingleChannel", ShaderByteCodeType.PixelShader)]
		PixelShaderResource pixelShader_singleChannel;

		public GenerateNormalMapShaders (Direct3D11GraphicsDevice graphicsDevice) {
			this.graphicsDevice = graphicsDevice;
			this.triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>();
		}

		public PipelineState GetPipelineStateMultiChannel (ColorChannel colorChannel) {
			return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, pixelShaders_multichannel[(int) colorChannel]);
		}

		public PipelineState GetPipelineStateSingleChannel () {
			return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, pixelShader_singleChannel);
		}

		public void Dispose () {
			graphicsDevice.ShaderCollectionFactory.Release(triShaders);
			Utilities.SafeDisposeAll(pixelShaders_multichannel);
			Utilities.SafeDispose(ref pixelShader_singleChannel);
		}
	}

	[ShaderCollection("God rays", SchaderCollectionStorage.PreferShared)]
	public sealed class GodRaysShaders : IDisposable {
		const string baseEffectPath = "/fx/compositing/effects/";

		/// <summary>
		/// These values are sample counts, not positions, so they cannot index ps directly;
		/// GetPipelineState maps them to slots 0 to 3.
		/// </summary>
		public enum SampleCount {
			Eight = 8,
			Sixteen = 16,
			ThirtyTwo = 32,
			SixtyFour = 64
		}
		
		Direct3D11GraphicsDevice graphicsDevice;
		FullScreenTriangleShaders triShaders;
		
		[ShaderDescriptor(baseEffectPath + "/GodRays.fx", "PS", ShaderByteCodeType.PixelShader)]
		[ShaderEnumMacroRange("NUM_SAMPLES", typeof(SampleCount))]
		PixelShaderResource[] ps;

		public PipelineState GetPipelineState (SampleCount sampleCount) {
			// Eight stays at slot 0, Sixteen gives 1, ThirtyTwo gives 2 and SixtyFour gives 3. The
			// three tests exclude one another, so their order does not matter. Any other integer
			// cast to SampleCount also lands on slot 0 rather than throwing.
			int index = 0;
			if (sampleCount == SampleCount.Sixteen)
				index = 1;
			if (sampleCount == SampleCount.SixtyFour)
                index = 3;
			if (sampleCount == SampleCount.ThirtyTwo)
				index = 2;
					
			return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps[index]);
		}

		public GodRaysShaders (Direct3D11GraphicsDevice graphicsDevice) {
			this.graphicsDevice = graphicsDevice;
			this.triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>();
		}

		public void Dispose () {
			graphicsDevice.ShaderCollectionFactory.Release(triShaders);
			Utilities.SafeDisposeAll(ps);
		}
	}

	[ShaderCollection("Gradient 1d", SchaderCollectionStorage.PreferShared)]
	public sealed class Gradient1dShaders : IDisposable {
		const string baseEffectPath = "/fx/compositing/effects/";
		
		Direct3D11GraphicsDevice graphicsDevice;
		FullScreenTriangleShaders triShaders;
		
		/// <summary>
		/// Four entry points of one effect file, each held in its own field and reached through its
		/// own getter, with no macros involved.
		/// </summary>
		[ShaderDescriptor(baseEffectPath + "/Gradient1d.fx", "PS_PerChannel", ShaderByteCodeType.PixelShader)]
		PixelShaderResource ps_perchannel;
		
		[ShaderDescriptor(baseEffectPath + "/Gradient1d.fx", "PS_Luminance", ShaderByteCodeType.PixelShader)]
		PixelShaderResource ps_luminance;
		
		[ShaderDescriptor(baseEffectPath + "/Gradient1d.fx", "PS_SingleChannel", ShaderByteCodeType.PixelShader)]
		PixelShaderResource ps_singlechannel;
		
		[ShaderDescriptor(baseEffectPath + "/Gradient1d.fx", "PS_SingleChannel_ToColor", ShaderByteCodeType.PixelShader)]
		PixelShaderResource ps_singlechannel_tocolor; 

		public PipelineState GetPipelineState_PerChannel () {
			return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_perchannel);
		}

		public PipelineState GetPipelineState_Luminance () {
			return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_luminance);
		}

		public PipelineState GetPipelineState_SingleChannel () {
			return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_singlechannel);
		}

		public PipelineState GetPipelineState_SingleChannel_ToColor () {
			return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_singlechannel_tocolor);
		}

		public Gradient1dShaders (Direct3D11GraphicsDevice graphicsDevice) {
			this.graphicsDevice = graphicsDevice;
			this.triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>();
		}

		/// <summary>
		/// Returns the shared collection, then disposes each of the four single-variant fields.
		/// </summary>
		public void Dispose () {
			graphicsDevice.ShaderCollectionFactory.Release(triShaders);
			Utilities.SafeDispose(ref ps_perchannel);
			Utilities.SafeDispose(ref ps_luminance);
			Utilities.SafeDispose(ref ps_singlechannel);
			Utilities.SafeDispose(ref ps_singlechannel_tocolor);
		}
	}

	/// <summary>
	/// Unmasked and masked HSCB variants, plus a struct laying out four colour adjustment values.
	/// </summary>
	[ShaderCollection("HSCB", SchaderCollectionStorage.PreferShared)]
	public sealed class HSCBShader : IDisposable  {
		const string baseEffectPath = "/fx/compositing/effects/";

		/// <summary>
		/// Four 4-byte floats make 16 bytes in declaration order, so reordering the fields changes
		/// which value sits at which offset. Nothing in this class reads the struct.
		/// </summary>
		public struct cbuffer {
			public float hueShift;
			public float brightness;
			public float contrast;
			public float saturation;
		}

		Direct3D11GraphicsDevice graphicsDevice;
		FullScreenTriangleShaders triShaders;
		
		[ShaderDescriptor(baseEffectPath + "/HSCB.fx", "PS", ShaderByteCodeType.PixelShader)]
		PixelShaderResource ps;
		
		[ShaderDescriptor(baseEffectPath + "/HSCB.fx", "PS", ShaderByteCodeType.PixelShader)]
		[ShaderMacro("USE_MASK", "1")]
		PixelShaderResource ps_mask;

		public PipelineState GetPipelineState () {
			return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps);
		}

		public PipelineState GetPipelineStateMask () {
			return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_mask);
		}

		public HSCBShader (Direct3D11GraphicsDevice graphicsDevice) {
			this.graphicsDevice = graphicsDevice;
			this.triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>();
		}

		public void Dispose () {
			graphicsDevice.ShaderCollectionFactory.Release(triShaders);
			Utilities.SafeDispose(ref ps);
			Utilities.SafeDispose(ref ps_mask);
		}
	}

	[ShaderCollection("Invert", SchaderCollectionStorage.PreferShared)]
	public sealed class InvertShaders : IDisposable {
		const string baseEffectPath = "/fx/compositing/effects/";

		/// <summary>
		/// Implicit values 0, 1 and 2. GetPipelineState multiplies them by two, so inserting a
		/// member shifts the slots of every later mode.
		/// </summary>
		public enum Mode {
			Rgb,
			Alpha,
			RgbAndAlpha
		}

		Direct3D11GraphicsDevice graphicsDevice;
		FullScreenTriangleShaders triShaders;
		
		[ShaderDescriptor(baseEffectPath + "/Invert.fx", "PS", ShaderByteCodeType.PixelShader)]
		[ShaderEnumMacroRange("INVERT_MODE", typeof(Mode))]
		[ShaderBoolMacro("USE_MASK", ShaderBoolMacro.Mode.ZeroOne)]
		PixelShaderResource[] ps;

		public PipelineState GetPipelineState (Mode mode, bool useMask) {
			// macro is "no mask, mask" for each mode.
			int index = ((int) mode) * 2;
			if (useMask)
				index++;
			
			return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps[index]);
		}

		public InvertShaders (Direct3D11GraphicsDevice graphicsDevice) {
			this.graphicsDevice = graphicsDevice;
			this.triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>();
		}

		public void Dispose () {
			graphicsDevice.ShaderCollectionFactory.Release(triShaders);
			Utilities.SafeDisposeAll(ps);
		}
	}

	[ShaderCollection("Normalize", SchaderCollectionStorage.PreferShared)]
	public sealed class NormalizeShaders : IDisposable {
		const string baseEffectPath = "/fx/compositing/effects/";

		/// <summary>
		/// Two modes times mask off and on gives four variants in ps.
		/// </summary>
		public enum Mode {
			Rgb = 0,
			Rgba = 1
		}

		Direct3D11GraphicsDevice graphicsDevice;
		FullScreenTriangleShaders triShaders;
		
		[ShaderDescriptor(baseEffectPath + "/Normalize.fx", "PS", ShaderByteCodeType.PixelShader)]
		[ShaderEnumMacroRange("NORMALIZE_MODE", typeof(Mode))]
		[ShaderBoolMacro("USE_MASK", ShaderBoolMacro.Mode.ZeroOne)]
		PixelShaderResource[] ps;

		public PipelineState GetPipelineState (Mode mode, bool useMask) {
			// macro is "no mask, mask" for each mode.
			int index = ((int) mode) * 2;
			if (useMask)
				index++;
			
			return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps[index]);
		}

		public NormalizeShaders (Direct3D11GraphicsDevice graphicsDevice) {
			this.graphicsDevice = graphicsDevice;
			this.triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>();
		}

		public void Dispose () { 
			// Disposes the variants before releasing the shared collection; each step works on a
			// different field.
			Utilities.SafeDisposeAll(ps);
			graphicsDevice.ShaderCollectionFactory.Release(triShaders);
		}
	}

	[ShaderCollection("Premultiply", SchaderCollectionStorage.PreferShared)]
	public sealed class PremultiplyShaders : IDisposable {
		const string baseEffectPath = "/fx/compositing/effects/";
		
		Direct3D11GraphicsDevice graphicsDevice;
		FullScreenTriangleShaders triShaders;
		
		[ShaderDescriptor(baseEffectPath + "/Premultiply.fx", "PS", ShaderByteCodeType.PixelShader)]
		[ShaderBoolMacro("USE_MASK", ShaderBoolMacro.Mode.ZeroOne)]
		PixelShaderResource[] ps;

		/// <summary>
		/// Slot 0 is the unmasked variant and slot 1 the masked one.
		/// </summary>
		public PipelineState GetPipelineState (bool useMask) {
			int index = 0;
			if (useMask)
				index++;
			
			return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps[index]);
		}

		public PremultiplyShaders (Direct3D11GraphicsDevice graphicsDevice) {
			this.graphicsDevice = graphicsDevice;
			this.triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>();
		}

		public void Dispose () {
			graphicsDevice.ShaderCollectionFactory.Release(triShaders);
			Utilities.SafeDisposeAll(ps);
		}
	}

	[ShaderCollection("Shift RGB", SchaderCollectionStorage.PreferShared)]
	public sealed class ShiftRGBShaders : IDisposable {
		const string baseEffectPath = "/fx/compositing/effects/";
		
		Direct3D11GraphicsDevice graphicsDevice;
		FullScreenTriangleShaders triShaders;
		
		/// <summary>
		/// Unmasked variants, one per ShiftRGBControlMode, indexed by the mode cast to int.
		/// </summary>
		[ShaderDescriptor(baseEffectPath + "/ShiftRgb.fx", "PS", ShaderByteCodeType.PixelShader)]
		[ShaderEnumMacroRange("CONTROL_TEXTURE_MODE", typeof(ShiftRGBControlMode))]
		PixelShaderResource[] ps;
		
		/// <summary>
		/// The same range of modes compiled with USE_MASK set to 1, kept as a separate array so
		/// that both getters index by mode alone.
		/// </summary>
		[ShaderDescriptor(baseEffectPath + "/ShiftRgb.fx", "PS", ShaderByteCodeType.PixelShader)]
		[ShaderMacro("USE_MASK", "1")]
		[ShaderEnumMacroRange("CONTROL_TEXTURE_MODE", typeof(ShiftRGBControlMode))]
		PixelShaderResource[] ps_mask;

		public PipelineState GetPipelineState (ShiftRGBControlMode controlMode) {
			return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps[(int) controlMode]);
		}

		public PipelineState GetPipelineStateMask (ShiftRGBControlMode controlMode) {
			return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_mask[(int) controlMode]);
		}

		public ShiftRGBShaders (Direct3D11GraphicsDevice graphicsDevice) {
			this.graphicsDevice = graphicsDevice;
			this.triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>();
		}

		public void Dispose () {
			graphicsDevice.ShaderCollectionFactory.Release(triShaders);
			Utilities.SafeDisposeAll(ps);
			Utilities.SafeDisposeAll(ps_mask);
		}
	}

	/// <summary>
	/// Three entry points, each compiled with and without USE_MASK; every array is read at 0 for no
	/// mask and at 1 for the mask.
	/// </summary>
	[ShaderCollection("Sobel", SchaderCollectionStorage.PreferShared)]
	public sealed class SobelShaders : IDisposable {
		const string baseEffectPath = "/fx/compositing/effects/";
		
		Direct3D11GraphicsDevice graphicsDevice;
		FullScreenTriangleShaders triShaders;
		
		[ShaderDescriptor(baseEffectPath + "/Sobel.fx", "PS_ControlTexture", ShaderByteCodeType.PixelShader)]
		[ShaderBoolMacro("USE_MASK", ShaderBoolMacro.Mode.ZeroOne)]
		PixelShaderResource[] ps_controlTexture;
		
		/// <summary>
		/// Holds the PS_SelfAlpha entry point and is read by GetPipelineStateAlpha.
		/// </summary>
		[ShaderDescriptor(baseEffectPath + "/Sobel.fx", "PS_SelfAlpha", ShaderByteCodeType.PixelShader)]
		[ShaderBoolMacro("USE_MASK", ShaderBoolMacro.Mode.ZeroOne)]
		PixelShaderResource[] ps_setalpha;
		
		[ShaderDescriptor(baseEffectPath + "/Sobel.fx", "PS_SelfLuminance", ShaderByteCodeType.PixelShader)]
		[ShaderBoolMacro("USE_MASK", ShaderBoolMacro.Mode.ZeroOne)]
		PixelShaderResource[] ps_selfluminance;

		/// <summary>
		/// Reads ps_selfluminance; the mask flag only chooses the slot.
		/// </summary>
		public PipelineState GetPipelineStateLuminance (bool useMask) {
			int index = useMask ? 1 : 0;
			return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_selfluminance[index]);
		}

		public PipelineState GetPipelineStateAlpha (bool useMask) {
			int index = useMask ? 1 : 0;
			return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_setalpha[index]);
		}

		public PipelineState GetPipelineStateControlTexture (bool useMask) {
			int index = useMask ? 1 : 0;
			return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, ps_controlTexture[index]);
		}

		public SobelShaders (Direct3D11GraphicsDevice graphicsDevice) {
			this.graphicsDevice = graphicsDevice;
			this.triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>();
		}

		/// <summary>
		/// Returns the shared collection, then disposes every variant held in the three arrays.
		/// </summary>
		public void Dispose () {
			graphicsDevice.ShaderCollectionFactory.Release(triShaders);
			Utilities.SafeDisposeAll(ps_controlTexture);
			Utilities.SafeDisposeAll(ps_setalpha);
			Utilities.SafeDisposeAll(ps_selfluminance);
		}
	}
}
