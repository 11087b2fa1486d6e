/*
 * Builds sixteen Direct3D 11 sampler states from a device, each derived from the previous one by
 * changing the filter, address mode, border color or comparison. They are returned either by a
 * preset index or by a filter and address pair. The first twelve form a grid of three filters by
 * four address modes, laid out so that filter×4 + address finds the slot. The last four are border
 * and comparison variants, and all are released together in Dispose.
 */
using System;
using Core = SeldaVik.Core.Graphics;
using D3D = SharpDX.Direct3D;
using D3D11 = SharpDX.Direct3D11;
using SharpDX;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SharpDX.Mathematics.Interop;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// This class holds a list of default Sampler state objects.
    /// DON'T FORGET TO CALL DISPOSE() ON THIS OBJECT!
    /// </summary>
    public class SamplerStates : IDisposable
    {
        /// <summary>
        /// Slots 0–3 are linear, 4–7 point and 8–11 anisotropic, each in the order wrap, clamp,
        /// mirror, border; 12–15 hold the white-border and comparison samplers.
        /// </summary>
        D3D11.SamplerState[] defaultStates;

        /// <summary>
        /// Constructs the holder class
        /// </summary>
        public SamplerStates(D3D11.Device device, int defaultAnisotropyLevel = 4)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }

            // 0x10 gives the sixteen slots, all filled below.
            defaultStates = new D3D11.SamplerState[0x10];

            // MinimumLod float.MinValue and MaximumLod float.MaxValue leave the mip range
            // unclamped. MaximumAnisotropy takes defaultAnisotropyLevel (4 unless given), which
            // Direct3D 11 applies only with anisotropic filtering.
            var description = new D3D11.SamplerStateDescription()
            {
                //Basic description, indexing relates to SamplerStatePreset
                AddressU = D3D11.TextureAddressMode.Wrap,
                AddressV = D3D11.TextureAddressMode.Wrap,
                AddressW = D3D11.TextureAddressMode.Wrap,
                BorderColor = Color4.Black,
                ComparisonFunction = D3D11.Comparison.Always,
                Filter = D3D11.Filter.MinMagMipLinear,
                MaximumAnisotropy = defaultAnisotropyLevel,
                MaximumLod = float.MaxValue,
                MinimumLod = float.MinValue,
                MipLodBias = 0.0f
            };

            //Linear sampling
            defaultStates[0] = new D3D11.SamplerState(device, description); //linear,wrap
            // ApplyUniformAddressMode changes and returns a copy of the struct, so its result must
            // be assigned back, or description would keep the previous mode.
            description = description.ApplyUniformAddressMode(D3D11.TextureAddressMode.Clamp);
            defaultStates[1] = new D3D11.SamplerState(device, description); //linear,clamp
            description = description.ApplyUniformAddressMode(D3D11.TextureAddressMode.Mirror);
            defaultStates[2] = new D3D11.SamplerState(device, description); //linear,mirror
            description = description.ApplyUniformAddressMode(D3D11.TextureAddressMode.Border);
            defaultStates[3] = new D3D11.SamplerState(device, description); //linear,border

            //Point sampling
            description.Filter = D3D11.Filter.MinMagMipPoint;
            // The filter is changed first and the address mode then reset to Wrap, because
            // description still holds Border from slot 3.
            description = description.ApplyUniformAddressMode(D3D11.TextureAddressMode.Wrap);
            defaultStates[4] = new D3D11.SamplerState(device, description); //point,wrap
            description = description.ApplyUniformAddressMode(D3D11.TextureAddressMode.Clamp);
            defaultStates[5] = new D3D11.SamplerState(device, description); //point,clamp
            description = description.ApplyUniformAddressMode(D3D11.TextureAddressMode.Mirror);
            defaultStates[6] = new D3D11.SamplerState(device, description); //point,mirror
            description = description.ApplyUniformAddressMode(D3D11.TextureAddressMode.Border);
            defaultStates[7] = new D3D11.SamplerState(device, description); //point,border

            //Anisotropic sampling
            description.Filter = D3D11.Filter.Anisotropic;
            // Same reset as for point sampling: Border from slot 7 is replaced by Wrap before slot
            // 8.
            description = description.ApplyUniformAddressMode(D3D11.TextureAddressMode.Wrap);
            defaultStates[8] = new D3D11.SamplerState(device, description); //anisotropic,wrap
            description = description.ApplyUniformAddressMode(D3D11.TextureAddressMode.Clamp);
            defaultStates[9] = new D3D11.SamplerState(device, description); //anisotropic,clamp
            description = description.ApplyUniformAddressMode(D3D11.TextureAddressMode.Mirror);
            defaultStates[10] = new D3D11.SamplerState(device, description); //anisotropic,mirror
            description = description.ApplyUniformAddressMode(D3D11.TextureAddressMode.Border);
            defaultStates[11] = new D3D11.SamplerState(device, description); //anisotropic,border

            //Border render stuff
            description.Filter = D3D11.Filter.MinMagMipPoint;
            // Slot 12 keeps the Border mode left by slot 11 and switches to point filtering with a
            // white border, so lookups outside the texture return 1.0 in every channel.
            description.BorderColor = Color4.White;
            defaultStates[12] = new D3D11.SamplerState(device, description); //point,border,white

            //Comparison sampling
            description.Filter = D3D11.Filter.ComparisonMinMagMipPoint;
            // Slot 13 compares the reference value with each texel using Less, giving 1 where it
            // passes and 0 otherwise. Coordinates outside the texture compare against the white
            // border value 1.0.
            description.ComparisonFunction = D3D11.Comparison.Less;
            defaultStates[13] = new D3D11.SamplerState(device, description); //point,border,white,less
            description.Filter = D3D11.Filter.ComparisonMinMagMipLinear;
            // Slot 14 filters the 0/1 comparison results linearly. At a point midway between four
            // texels, two passing gives 0.5.
            defaultStates[14] = new D3D11.SamplerState(device, description); //linear,border,white,less
            description.Filter = D3D11.Filter.MinMagMipLinear;
            description.ComparisonFunction = D3D11.Comparison.Less;
            // Slot 15 uses plain linear filtering and keeps the Border mode and white border from
            // the slots before.
            defaultStates[15] = new D3D11.SamplerState(device, description); //linear,border,white
        }

        /// <summary>
        /// Returns a single sampler state
        /// </summary>
        public SharpDX.Direct3D11.SamplerState GetState(SamplerStatePreset preset)
        {
            // The preset value is the raw index, so enum values must follow the slot layout above;
            // anything outside 0 to 15 throws.
            return defaultStates[(int)preset];
        }

        /// <summary>
        /// Returns a specific sampler state
        /// </summary>
        public SharpDX.Direct3D11.SamplerState GetState(SamplerFilterPreset filter, SamplerClampPreset address)
        {
            // Filter picks a block of four and address the slot within it. Filter value 2 and
            // address value 1 give 2×4 + 1 = 9, anisotropic with clamp in the layout above. An
            // address value above 3 would reach into the next filter's block.
            return defaultStates[(int)filter * 4 + (int)address];
        }

        /// <summary>
        /// Disposes all state objects
        /// </summary>
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDisposeAll(defaultStates);
        }
    }
}
