/*
 * Reports whether a reflected function suits it, and builds, for a node container, a callback run
 * against an effect instance that returns a Boolean.
 */
using SeldaVik.API.DX11;
using FeralTic.DX11;
using System;

using SharpDX.D3DCompiler;

namespace SeldaVik.Core.DX11.Library
{
    public interface IOptionalHandler
    {
        Boolean CanCreate(FunctionReflection func);

        Func<EffectInstance, Boolean> Create(ISceneGraphNodeContainer container);
    }
}
