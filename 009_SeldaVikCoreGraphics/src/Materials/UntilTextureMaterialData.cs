/*
 * Pairs a texture identifier with a Color4 color for one material.
 */
using System;

namespace SeldaVik.Core.Graphics.Materials
{
    using Vector2 = SharpDX.Vector2;
    using Vector3 = SharpDX.Vector3;

    public struct UntilTextureMaterialData
    {        
        public Guid TextureId;
        public SharpDX.Color4 Color;
    }      
}
