/*
 * Lets a user pick which shader class is bound to a named shader interface. BeforeUpdate creates a
 * "Mode" enum parameter listing the classes for BindInterface. OnApply then binds the picked class
 * name to that interface. Both steps are skipped when BindInterface is empty. OnApply depends on
 * BeforeUpdate having created mode first, and BindInterface must not be null.
 */
using System;

using SeldaVik.Core;
using SeldaVik.Patches.DX11.Rendering;

using SeldaVik.API;
using SeldaVik.API.DX11;

using SeldaVik.DX11.SceneGraph;

using FeralTic.DX11.Geometry;
using FeralTic.DX11;

using SharpDX.Direct3D11;
using SharpDX;

namespace SeldaVik.Patches.DX11
{
    public class SubShaderCache : ShaderParameterCache
    {
        public String BindInterface { get; set; }
        IEnumParameter mode;
        protected override void BeforeUpdate(FeralTic.DX11.EffectInstance instance)
        {
            if (BindInterface.Length > 0)
            {
                mode = container.CreateEnumParameter("Mode");

                ShaderClassEnum generic = new ShaderClassEnum();
                generic.Initialize(instance, BindInterface);
                mode.SetEnum(generic);
            }
        }

        protected override void OnApply(FeralTic.DX11.EffectInstance instance)
        {
            if (BindInterface.Length > 0)
            {
                try
                {
                    // An enum with no elements has no class name to bind, so nothing is bound. Any
                    // exception from binding is discarded so applying still completes.
                    if (mode.ElementCount > 0)
                    {
                        instance.BindClass(mode.ValueAsString, BindInterface);
                    }
                }
                catch { }
            }
        }
    }
}
