/*
 * Graph node that has the patch's output provider create its sink pin when a container is
 * assigned, and on every Evaluate wire that pin into the graph's output node; Collect and Reset do
 * nothing.
 */
using SeldaVik.Core.DX11;
using SeldaVik.Core.Graph.Interface;
using SeldaVik.Graph.Interface;
using SeldaVik.Graph.Interface.RootPatch;
using SharpDX;

namespace SeldaVik.Core.Graph.Interface
{
    public class ShaderOutputNode : BaseShaderPatchNodeInstance
    {
        public override void Collect()
        {
          
        }

        public override void Reset()
        {
        }

        public override void Evaluate()
        {
            Container.Graph.OutputProvider.Link(this.Container);

       
        }

        protected override void Initialized()
        {
           this.Container.ShaderPatch.outputProvider.Init(this.Container);
        }
    }
}
