/*
 * Describes a post-processing unit: Kind picks its slot under smart ordering, and
 * CustomOutputFormat, when set, overrides the output target's format.
 */
using System.Collections.Generic;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    public class ScenePostProcessorUnitDescriptor
    {
        public bool ContextOnlyOperation;
        public bool ProcessInPlace;
        public SharpDX.DXGI.Format? CustomOutputFormat;
        public ScenePostProcessorKind Kind;

        public System.Collections.Generic.IReadOnlyList<ScenePostProcessorSharedResourceKind> RequiredSharedResources;
    }
}
