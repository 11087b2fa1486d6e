/*
 * Gives a scene graph node its host services: scene manager, render device and context, state pin,
 * sub-object sink and node ID, plus calls to bind an interface instance and register a handler
 * type, which allows multiples by default.
 */
using FeralTic.DX11;
using SeldaVik.Core.DX11.Renderer;
using SeldaVik.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Runtime.Graph;
using System;

namespace SeldaVik.API.DX11
{
    public interface ISceneGraphNodeContainer : INodeContainer<ISceneGraphPinFactory>
    {
        ISceneManager SceneManager { get; }

        RenderDevice RenderDevice { get; }

        RenderContext RenderContext { get; }

        IEventMultiSinkPin StatePin { get; }

        SubObjectSinkPin Sink { get; }

        void BindInterface<T>(T instance);

        void AddHandler<T>(Boolean allowmultiple = true);
       
        Guid NodeId { get; }
    }
}
