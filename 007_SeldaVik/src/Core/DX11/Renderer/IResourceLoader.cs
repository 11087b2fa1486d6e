/*
 * Scene manager exposing a child processor and a resource loader; the loader accepts load tasks
 * taking a RenderDevice and update tasks taking a RenderContext.
 */
using FeralTic.DX11;
using SeldaVik.Core.DX11;

using System;

namespace SeldaVik.Core.DX11.Renderer
{
    public interface ISceneManager
    {
        IChildProcessor ChildProcessor { get; }

        IResourceLoader ResourceLoader { get; }
    }

    public interface IResourceLoader
    {
        void AddLoadTask(Action<RenderDevice> createAction);

        void AddUpdateTask(Action<RenderContext> updateAction);
    }
}
