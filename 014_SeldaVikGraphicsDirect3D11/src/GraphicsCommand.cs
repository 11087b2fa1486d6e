/*
 * Defines how graphics work is expressed: a command carries a name and runs against a
 * Direct3D11GraphicsContext. An observer is told when each command begins and ends, together with
 * a long id. An encoder accepts commands one at a time and nests them in groups. A split command
 * is given as a Begin and End pair, and a processor's Flush pushes the work out.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths;
using SharpDX.Direct3D11;
using System.Runtime.CompilerServices;

namespace SeldaVik.Graphics.Direct3D11
{
    public delegate void GraphicsCommandDelegate(Direct3D11GraphicsContext graphicsContext);


    public interface IGraphicsCommand
    {
        string Name { get; }
        void Execute(Direct3D11GraphicsContext graphicsContext);
    }


    public interface IGraphicsCommandObserver
    {
        /// <summary>
        /// The command is passed by ref, so the observer works on the caller's variable rather than
        /// on a copy, both here and in End.
        /// </summary>
        void Begin(Direct3D11GraphicsContext graphicsContext, long commandId, ref GraphicsCommand command);
        void End(Direct3D11GraphicsContext graphicsContext, long commandId, ref GraphicsCommand command);
        void BeginGroup(ref GraphicsCommandGroup group);
        void EndGroup();
    }


    public interface IGraphicsCommandEncoder
    {
        void PushGroup(ref GraphicsCommandGroup commandGroup);
        void PopGroup();

        void PushCommand(ref GraphicsCommand command);
        void BeginSplitCommand(ref GraphicsCommand command);
        void EndSplitCommand(ref GraphicsCommand command);
    }


    public interface IGraphicsCommandProcessor
    {
        void Flush();
    }


    /// <summary>
    /// Backed by int, so Immediate is 0, Queued is 1 and BlockingCollection is 2.
    /// </summary>
    public enum CommandRecordMode : int
    {
        Immediate,
        Queued,
        BlockingCollection,
    }
}
