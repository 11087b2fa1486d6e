/*
 * Resource object that also carries a string ResourceKey.
 */
using System;
using SeldaVik.DX11.Interfaces;

namespace SeldaVik.DX11.SceneGraph
{
    public interface IResourceKeyObject: IResourceObject
    {
        String ResourceKey { get; }
    }
}
