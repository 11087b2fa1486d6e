using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graph.Interface;
using SharpDX;
using SharpDX.Direct3D11;
using System.Collections.Generic;


namespace SeldaVik.Graphics.Direct3D11
{
    // separate class allowing us to push position
    // offsets
    public class DiscAppender
    {
        /// <summary>
        /// Positions in this list are already offset by the position stack at the time each disc
        /// was appended.
        /// </summary>
        public StructList<DiscDescriptor> discs;
        Vector3 currentPosition;

        public Vector3 CurrentPosition => currentPosition;

        /// <summary>
        /// The stack's base entry is Vector3.Zero, so Peek works before any push.
        /// </summary>
        Stack<Vector3> positions = new Stack<Vector3>();


        public DiscAppender(int capacity)
        {
            discs = new StructList<DiscDescriptor>(capacity);
            positions.Push(Vector3.Zero);
        }

        /// <summary>
        /// Offsets accumulate: pushing (1,0,0) and then (0,2,0) makes the current position (1,2,0).
        /// </summary>
        public void PushPosition(Vector3 position)
        {
            currentPosition = position + positions.Peek();
            positions.Push(currentPosition);
        }

        /// <summary>
        /// Pop discards the value that was pushed last, so currentPosition reverts to the
        /// parent offset. Each pop must pair with an earlier push, or the base zero entry
        /// is removed and later Peek calls fail.
        /// </summary>
        public void PopPosition()
        {
            positions.Pop();
            currentPosition = positions.Peek();
        }

        /// <summary>
        /// The caller's descriptor is left unchanged, because only the copy receives the offset.
        /// </summary>
        public void Append(ref DiscDescriptor descriptor)
        {
            DiscDescriptor copy = descriptor;
            copy.Position += currentPosition;
            discs.Add(copy);
        }
    }
}
