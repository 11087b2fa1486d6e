/*
 * Filters shader reflection results by name for particle effects: constant buffers and resources
 * whose names appear in the two reserved lists are rejected, and every other one passes.
 */
using SeldaVik.Core.D3DCompiler.Reflection;
using System.Linq;

namespace SeldaVik.Graphics.Direct3D11.Effects {
    public class ParticleReflectionPredicate : IShaderReflectionPredicate {
        static readonly string[] ReservedBuffers = new string[] {
            "cbEmitData",
        };

        static readonly string[] ReservedSB = new string [] {
            "PositionBuffer",
            "VelocityBuffer",
            "CollisionBuffer",

            "SelectionCountBuffer",
            "SelectionIDBuffer",

            "WeightBuffer",
            "ForceBuffer",
            "ColorBuffer",
            "AgeBuffer",
            "SizeBuffer",

            "NormalsBuffer",
            "TexCoordsBuffer",

            "EmitterIDBuffer",
            "CollisionDataBuffer",

            "MassBuffer",
            "InitialPositionBuffer",
            "TargetPositionBuffer",

            "CustomBuffer",
        };

        public bool TestConstantBuffer(ShaderConstantBuffer constantBuffer) {
            // LINQ Contains with the default comparer matches names exactly and case-sensitively;
            // a buffer named cbEmitData returns false, and any other name returns true.
            return !ReservedBuffers.Contains(constantBuffer.Name);
        }

        public bool TestResource(ShaderResource resource) {
            return !ReservedSB.Contains(resource.Name);
        }
    }
}
