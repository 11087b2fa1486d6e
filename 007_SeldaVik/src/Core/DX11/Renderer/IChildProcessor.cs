/*
 * Begins a frame and processes typed child instances with an update action and a multiplicity
 * flag.
 */
using System;

namespace SeldaVik.Core.DX11.Renderer
{
    public interface IChildProcessor
    {
        void BeginFrame();

        void ProcessChild<T>(T instance, Action updateAction, Boolean allowMultiple);
    }
}
