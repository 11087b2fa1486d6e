/*
 * Pairs an index count with a raw pointer to index data.
 */
using System;

namespace SeldaVik.Core.Graphics
{
    public struct IndexAttributeProperty
    {
        public int IndexCount;        
        public IntPtr DataPointer;
    }
}
