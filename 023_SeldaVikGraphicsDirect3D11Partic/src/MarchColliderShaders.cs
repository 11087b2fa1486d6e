/*
 * Declares two compute-shader collections for particle colliders. MarchColliderShaders holds one
 * shader per ColliderKind value, built from one effect file through the COLLIDER_TYPE macro.
 * RayColliderShaders holds three separate shaders, one each for sphere, plane and box. The sphere,
 * plane and box colliders each request the same RayColliderShaders collection and pick their own
 * entry from it.
 */
using SeldaVik.Core.Graphics;
using SeldaVik.Core;
using System;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    [ShaderCollection("Particles : march collider", SchaderCollectionStorage.PreferIsolated)]
    public class MarchColliderShaders
        : IDisposable
    {
        [ShaderDescriptor("/fx/particles/colliders//MarchCollider.fx", "CS", ShaderByteCodeType.ComputeShader)]
        [ShaderEnumMacroRange("COLLIDER_TYPE", typeof(ColliderKind))]
        SharpDX.Direct3D11.ComputeShader[] colliders;

        public SharpDX.Direct3D11.ComputeShader GetShader(ColliderKind kind)
        {
            // The enum value is used directly as the array index, so the ColliderKind values must
            // run from 0 without gaps to line up with colliders.
            int idx = (int)kind;
            return colliders[idx];
        }

        public void Dispose()
        {
            Utilities.SafeDisposeAll(colliders);
        }
    }


    /// <summary>
    /// Returned to the factory through Release by each collider that created it.
    /// </summary>
    [ShaderCollection("Particles : ray cast collider", SchaderCollectionStorage.PreferIsolated)]
    public class RayColliderShaders
        : IDisposable
    {
        [ShaderDescriptor("/fx/particles/colliders//SphereCollider.fx", "CS", ShaderByteCodeType.ComputeShader)]
        ComputeShaderResource sphere;

        [ShaderDescriptor("/fx/particles/colliders//PlaneCollider.fx", "CS", ShaderByteCodeType.ComputeShader)]
        ComputeShaderResource plane;

        [ShaderDescriptor("/fx/particles/colliders//BoxCollider.fx", "CS", ShaderByteCodeType.ComputeShader)]
        ComputeShaderResource box;

        public ComputeShaderResource Sphere()
        {
            return sphere;
        }

        public ComputeShaderResource Plane()
        {
            return plane;
        }

        public ComputeShaderResource Box()
        {
            return box;
        }

        public void Dispose()
        {
            // SafeDispose takes each field by ref, so the field itself can be cleared along with
            // the shader being released.
            Utilities.SafeDispose(ref sphere);
            Utilities.SafeDispose(ref plane);
            Utilities.SafeDispose(ref box);
        }
    }
}
