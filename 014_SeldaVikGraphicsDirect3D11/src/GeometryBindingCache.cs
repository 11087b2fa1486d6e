/*
 * Assigns small integer ids to vertex input layouts so that other code can refer to a layout by
 * id. The presets are registered first, in preset order, so a preset's id equals its preset index.
 * A custom element list receives the next free id the first time it is seen and keeps that id,
 * because the list only grows.
 */
using System;
using System.Collections.Generic;
using SharpDX;
using SeldaVik.Core.Graphics;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D11;
using SeldaVik.Graphics.Direct3D11.NativeInterop;

namespace SeldaVik.Graphics.Direct3D11
{
    public class GeometryBindingCache
    {
        struct GeometryBinding
        {
            public InputElement[] layout;
        }


        List<GeometryBinding> bindings = new List<GeometryBinding>(64);
        GeometryLayoutPresets presets = new GeometryLayoutPresets();
        public GeometryBindingCache()
        {
            for (int i = 0; i < presets.PresetCount; i++)
            {
                bindings.Add(new GeometryBinding() { layout = presets.GetPreset(i) });
            }


        }

        public int BindingCount => bindings.Count;

        public InputElement[] GetInputElement(int index)
        {
            return bindings[index].layout;
        }

        /// <summary>
        /// Custom lists are compared in order against every entry, presets included, so a custom
        /// list equal to a preset reuses the preset's id.
        /// </summary>
        public int GetBindingId(GeometryLayout geometryLayout)
        {
            if (geometryLayout.Type == GeometryLayoutType.Preset)
            {
                return presets.GetPresetIndex(geometryLayout.Preset.Layout, geometryLayout.Preset.Packing);
            }

            for (int i = 0; i < bindings.Count; i++)
            {
                if (InputElementExtensions.EqualWithOrder(geometryLayout.Custom.InputElements, bindings[i].layout))
                {
                    return i;
                }
            }

            bindings.Add(new GeometryBinding
            {
                layout = geometryLayout.Custom.InputElements
            });

            return bindings.Count - 1;
        }


    }
}
