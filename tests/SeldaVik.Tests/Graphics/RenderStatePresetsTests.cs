/*
 * Builds RenderStatePresets on a new hardware Direct3D 11 device and reads back the Direct3D
 * descriptions of its blend, rasterizer and depth-stencil states, to check the default state, the
 * states reached by preset name, and how WithDepthStencil makes a copy. Each test disposes the
 * presets with a using block.
 */
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using Xunit;
using Device = SharpDX.Direct3D11.Device;

namespace SeldaVik.Tests.Graphics
{
    /// <summary>
    /// The state presets the device builds (RenderStatePresets), reached by preset name.
    /// </summary>
    public class RenderStatePresetsTests
    {
        private static RenderStatePresets Create()
        {
            var device = new Device(DriverType.Hardware, DeviceCreationFlags.BgraSupport, FeatureLevel.Level_11_1, FeatureLevel.Level_11_0);
            // Device1 wraps the native pointer of the device just created.
            return new RenderStatePresets(new Device1(device.NativePointer));
        }

        [Fact]
        public void DefaultStateIsOpaqueBackCulledWithDepthTestAndWrite()
        {
            using (var presets = Create())
            {
                var state = presets.Default;
                // Only render target 0's blend description is checked.
                Assert.False(state.Blend.Description.RenderTarget[0].IsBlendEnabled);
                Assert.Equal(CullMode.Back, state.Rasterizer.Description.CullMode);
                Assert.True(state.DepthStencil.Description.IsDepthEnabled);
                Assert.Equal(DepthWriteMask.All, state.DepthStencil.Description.DepthWriteMask);
                Assert.Equal(Comparison.LessEqual, state.DepthStencil.Description.DepthComparison);
            }
        }

        [Fact]
        public void PresetNamesReachTheStatesTheyName()
        {
            using (var presets = Create())
            {
                var add = presets.Combined.GetState(RenderStatePreset.AddAll).Blend.Description.RenderTarget[0];
                // One/One adds the source to the destination.
                Assert.Equal(BlendOption.One, add.SourceBlend);
                Assert.Equal(BlendOption.One, add.DestinationBlend);

                var multiply = presets.Blend.GetState(BlendStatePreset.Multiply).Description.RenderTarget[0];
                // A source factor of DestinationColor multiplies the output by what is already in
                // the target.
                Assert.Equal(BlendOption.DestinationColor, multiply.SourceBlend);

                // Keep writes no colour channel at all.
                Assert.Equal(ColorWriteMaskFlags.None, presets.Blend.GetState(BlendStatePreset.Keep).Description.RenderTarget[0].RenderTargetWriteMask);
                Assert.Equal(Comparison.Equal, presets.DepthStencil.GetState(DepthStencilStatePreset.EqualReadOnly).Description.DepthComparison);
                Assert.False(presets.DepthStencil.GetState(DepthStencilStatePreset.Disabled).Description.IsDepthEnabled);
            }
        }

        [Fact]
        public void WithDepthStencilChangesOnlyTheClone()
        {
            using (var presets = Create())
            {
                var original = presets.Default;
                var readOnly = presets.DepthStencil.GetState(DepthStencilStatePreset.LessEqualReadOnly);
                // Clones the default state with the read-only depth state and stencil reference 3.
                var clone = original.WithDepthStencil(readOnly, 3);

                Assert.Same(readOnly, clone.DepthStencil);
                Assert.Equal(3, clone.DepthStencilReference);
                // The blend state is the same object in the clone, and the original keeps its
                // depth state and a reference of 0.
                Assert.Same(original.Blend, clone.Blend);
                Assert.NotSame(readOnly, original.DepthStencil);
                Assert.Equal(0, original.DepthStencilReference);
            }
        }
    }
}
